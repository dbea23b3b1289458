/*
 * Relays trigger, click and tooltip events to target by calling the configured method name with
 * SendMessage. An empty name or missing target drops the event, and a target without the method is
 * not an error.
 */
using UnityEngine;

public class ForwardEvent : MonoBehaviour
{
  public GameObject target;
  public string TriggerEnter=string.Empty;
  public string TriggerExit=string.Empty;
  public string Click=string.Empty;
  public string Tooltip=string.Empty;

  public void OnTriggerEnter(Collider other)
  {
   if( (TriggerEnter!=string.Empty) && (target!=null) ) target.SendMessage(TriggerEnter,other,SendMessageOptions.DontRequireReceiver);
  }
  
  public void OnTriggerExit(Collider other)
  {
   if( (TriggerExit!=string.Empty) && (target!=null) ) target.SendMessage(TriggerExit,other,SendMessageOptions.DontRequireReceiver);
  }
  
  public void OnClick()
  {
   // Click passes this GameObject so the receiver knows which button fired.
   if( (Click!=string.Empty) && (target!=null) ) target.SendMessage(Click,gameObject,SendMessageOptions.DontRequireReceiver);
  }

  public void OnTooltip( bool isin)
  {
     if( (Tooltip!=string.Empty) && (target!=null) ) target.SendMessage(Tooltip,new Container(gameObject,isin,0),SendMessageOptions.DontRequireReceiver);
  }

  /// <summary>
  /// Bundles sender, flag and number into the single argument SendMessage allows; the tooltip call
  /// here always sets ivalue to 0.
  /// </summary>
  public class Container : Object
  {
     public Container(GameObject sen, bool b, int i)
     {
     bvalue=b;
     ivalue=i;
     sender=sen;
     }
     public bool bvalue=false;
     public int ivalue=0;
     public GameObject sender;
  }

  

}
