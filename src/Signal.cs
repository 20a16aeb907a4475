using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Target objects and method names set in the scene; Invoke sends each target its method.
/// </summary>
[System.Serializable]
public class Signal
{
	public List<GameObject> targets;
	public List<string> methods;

	public void Invoke()
	{
		for (int i = 0; i < targets.Count; i++)
		{
			targets[i].SendMessage(methods[i]);
		}
	}
}
