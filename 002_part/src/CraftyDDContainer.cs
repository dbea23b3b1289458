using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

public class CraftyDDContainer : MonoBehaviour {

	public Item.EquipType type=Item.EquipType.noequip;
	public Vector2 itemOffset=Vector2.zero;

	protected UICraftyColorTint cct;

	void Awake(){
		cct=GetComponent<UICraftyColorTint>();
	}

	/// <summary>
	/// Tints a container whose type matches and untints any non-noequip container that is tinted, so
	/// noequip containers keep their tint.
	/// </summary>
	public void HighlightMatchingContainer(Item.EquipType tp){
		if(cct!=null){
			if(type == tp){
				cct.doTint(true);
			}else{
				if(type!=Item.EquipType.noequip && cct.isActive){
					cct.doTint(false);
				}
			}
		}
	}

	public void UnhighlightContainer(){
		if(cct!=null && cct.isActive){
			cct.doTint(false);
		}
	}
}
