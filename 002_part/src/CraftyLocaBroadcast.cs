/*
 * Relays a localization change to every UIRoot as OnLocalize, then down each extra receiver's
 * hierarchy, where having no handler is not an error.
 */
using UnityEngine;

public class CraftyLocaBroadcast : MonoBehaviour
{
	public GameObject[] additionalReceivers;


	public void UIRootLocalize (CraftyLocalization sender)
	{
			UIRoot.Broadcast("OnLocalize", sender);
			if (additionalReceivers.Length > 0)
			{
				foreach (GameObject go in additionalReceivers)
				{
					go.BroadcastMessage("OnLocalize", sender, SendMessageOptions.DontRequireReceiver);
				}
			}
		
		
	}
}
