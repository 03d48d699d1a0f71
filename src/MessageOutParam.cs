using System;

/// <summary>
/// Carries an answer back across SendMessage: the receiver writes ReturnValue (null when there is
/// nothing to report, otherwise a string, a GameObject or an object[]) and the sender reads it.
/// It must be a class so the receiver writes into the sender's object.
/// </summary>
public class MessageOutParam : IDisposable
{
	public object ReturnValue;

	public void Dispose()
	{
	}
}
