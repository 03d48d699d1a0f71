/*
 * Recolors every renderer found under the objects in objectsWithMats, including inactive children.
 * Awake records each renderer's material list once, keyed by renderer. SetMaterialColor first
 * picks the look: for the route manager's default color it restores shaders and properties from
 * that record through ResetMaterial, otherwise it gives each material the ReplaceShader shader
 * while keeping its main texture. It then writes the color into every material slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorMesh : MonoBehaviour
{
    public GameObject[] objectsWithMats;
    public string ReplaceShader = "Custom/TrackPlacementShader";
    private RouteManager mRouteManager;
    private Dictionary<Renderer, Material[]> mOriginalMaterials;
    
    /// <summary>
    /// Forwards to SetMaterialColor, so both spellings behave the same.
    /// </summary>
    public void setMaterialColor( Color iColor )
    {
        SetMaterialColor(iColor);
    }

    public void SetMaterialColor( Color iColor )
    {
        // The RouteManager component is found by object name on first use and cached for later
        // calls.
        if (mRouteManager == null)
        {
            mRouteManager = GameObject.Find("RouteManager").GetComponent<RouteManager>();
        }
        // hack to return to normal display for the default route color
        if (iColor == mRouteManager.defaultRouteMaterial)
        {
            ResetMaterial();
        }
        else
        {
            SetMaterial();
        }

        foreach (GameObject gObj in objectsWithMats)
        {
            Renderer[] lRenderers = gObj.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer lRenderer in lRenderers)
            {
                int lCount = lRenderer.materials.Length;
                if (lCount == 0)
                {
                    continue;
                }
                for (int idx = 0; idx < lCount; idx++)
                {
                    // Runs after the shader choice above, so the color lands on whichever shader
                    // is now active.
                    lRenderer.materials[idx].color = iColor;
                }
            }
        }
    }

    private void SetMaterial()
    {
        foreach (GameObject gObj in objectsWithMats)
        {
            Renderer[] lRenderers = gObj.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer lRenderer in lRenderers)
            {
                int lCount = lRenderer.materials.Length;
                if (lCount == 0)
                {
                    continue;
                }
                for (int idx = 0; idx < lCount; idx++)
                {
                    // The texture is read before the shader swap and written back after it, so
                    // each material keeps its main texture.
                    Texture lTex = lRenderer.materials[idx].mainTexture;
                    lRenderer.materials[idx].shader = Shader.Find(ReplaceShader);
                    lRenderer.materials[idx].mainTexture = lTex;
                }
            }
        }            
    }

    public void ResetMaterial()
    {
        foreach (GameObject gObj in objectsWithMats)
        {
            Renderer[] lRenderers = gObj.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer lRenderer in lRenderers)
            {
                int lCount = lRenderer.sharedMaterials.Length;
                if (lCount == 0)
                {
                    continue;
                }
                // Renderers that are not in the Awake record, such as children added later, are
                // left untouched.
                if (!mOriginalMaterials.ContainsKey(lRenderer))
                {
                    continue;
                }
                Material[] lOriginalMat = mOriginalMaterials[lRenderer];
                for (int idx = 0; idx < lCount; idx++)
                {
                    // Slot idx of the record is read directly, which relies on the renderer having
                    // the same slot count as it had at Awake.
                    lRenderer.sharedMaterials[idx].shader = lOriginalMat[idx].shader;
                    lRenderer.sharedMaterials[idx].CopyPropertiesFromMaterial(lOriginalMat[idx]);
                }
            }
        }            
    }

    void Awake()
    {
        if (mRouteManager == null)
        {
            mRouteManager = GameObject.Find("RouteManager").GetComponent<RouteManager>();
        }
        mOriginalMaterials = new Dictionary<Renderer, Material[]>();
        foreach (GameObject gObj in objectsWithMats)
        {
            Renderer[] lRenderers = gObj.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer lRenderer in lRenderers)
            {
                // A renderer that can be reached from two entries of objectsWithMats is recorded
                // only once.
                if (mOriginalMaterials.ContainsKey(lRenderer))
                {
                    continue;
                }
                int lCount = lRenderer.sharedMaterials.Length;
                if (lCount == 0)
                {
                    continue;
                }
                // A new array is built so the record keeps the slot list as it was at Awake, while
                // its entries refer to the same Material objects.
                Material[] lCopyList = new Material[lCount];
                for (int idx = 0; idx < lCount; idx++)
                {
                    lCopyList[idx] = lRenderer.sharedMaterials[idx];
                }
                mOriginalMaterials.Add(lRenderer, lCopyList);
            }
        }            
    }
}
