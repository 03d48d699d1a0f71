/*
 * Plays a rank-up animation while camera input and the QuestManager are paused. Once SetStartCount
 * has been called twice and the animation has stopped, Update restores both, asks for the next
 * quest message, hides the panel and resets the count.
 */
using UnityEngine;

public class GUIRankupMessage : GUIPanel
{
	public ParticleEmitter emitter;
	
	public int StartCount = 0;
	
	public override void OnPreShow()
	{
		base.OnPreShow();
		
		GlobalObjects.CameraInputPrevent();
		
		StartCount = 0;
		animation.Play();
		emitter.gameObject.active = false;	
		StartCount = 0;
		EL_Singleton<QuestManager>.GetInstance().enabled = false;
	}

	
	public void EmitParticle()
	{
		emitter.gameObject.active = true;
	}
	
	public void SetStartCount()
	{		
		StartCount++;
		
		if (StartCount >= 2)
		{
			animation.Stop();
		}
	}
	
	public void Update()
	{
		if (!animation.isPlaying && StartCount >= 2)
		{		
			GlobalObjects.CameraInputSetDefault();	
			
			EL_Singleton<QuestManager>.GetInstance().enabled = true;

			EL_Singleton<QuestManager>.GetInstance().ShowNextQuestMessage();	
				
			Hide();
			StartCount = 0;
		}
	}
}
