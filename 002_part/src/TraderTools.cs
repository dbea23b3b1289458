using UnityEngine;
using PRIVIVAN.Model;

using System.Collections.Generic;

public class TraderTools : Object
{


 public int currentBarterer;
 public int maxBarter;
 
 public int  lastBarter;
 
 public int barterCount;



 public int traderMood;

 CraftyDraggablePanel itemParent;
 GameObject itemPrefab;
 List<Transform> pages;
	
 
	public TraderTools(CraftyDraggablePanel ip, GameObject prefab, List<Transform> p  )
	{
	currentBarterer=0;
	lastBarter=0;
	maxBarter=50;
	barterCount=3;
	itemParent=ip;
	itemPrefab=prefab;
	pages=p;
	}
 
 private void clearPages()
 {
 	itemParent.ResetPosition();
	foreach( Transform i in pages)
	{
	ItemTradeView[] v=i.GetComponentsInChildren<ItemTradeView>(true);
	for( int e=0; e<v.Length; e++ )
	{
			// Immediate destruction removes old entries before the new ones are added and laid out
			// in the same call.
			UnityEngine.Object.DestroyImmediate(v[e].gameObject);
	}
	}
	itemParent.ResetPosition();
 }
 
 public void fillItems(ItemSet theitems, ITrader ths )
 {
 	clearPages();
 	
  // There are 14 items per page. After every 14th item the page is laid out and filling moves on.
  // pages must hold count/14+1 entries, so 28 items need 3, or the indexing throws.
  int colpp=14;
  var ccnt=0;
  var ctable=0;
  GameObject go;		
  Transform cur=pages[ctable];
		foreach( ItemSet.ItemEntry it in theitems.entry)
		{
		go=NGUITools.AddChild(cur.gameObject,itemPrefab);
		var iv=go.GetComponent<ItemTradeView>();
		iv.SetItem(it);
		iv.tr=ths;
		ccnt++;
		if( (ccnt%colpp)==0 )
		{
		cur.GetComponent<CSUITable>().Reposition();
		if( go.GetComponent<UIPanel>() != null ) Debug.Log("Panel after Reposition");
		ctable++;
		cur=pages[ctable];
		}
		
       if( Mathf.Abs(itemParent.bounds.center.x)>5000 ) Debug.Log("Exceeding bounds at item "+ccnt);
		}
		
		// An exact multiple of 14 leaves an empty page open, which is not counted: 28 items give 2
		// pages and 0 items give 0.
		if( (ccnt%colpp)==0) ctable--;
		ths.setPageCount(ctable+1);
		
       if( Mathf.Abs(itemParent.bounds.center.x)>5000 ) Debug.Log("Exceeding bounds before reposition");		
		
		cur.GetComponent<CSUITable>().Reposition();
       if( Mathf.Abs(itemParent.bounds.center.x)>5000 ) Debug.Log("Exceeding bounds after reposition");		
       
		itemParent.ResetPosition();
		forcePagePos(pages[0].position);
		
		Vector4 z=itemParent.panel.clipRange;
		// The clip range's y is pinned to -80 after every refill.
		z.y=-80f;
		itemParent.panel.clipRange=z;

 }
 
 public void forcePagePos(Vector3 pos)
 {
 var v=itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pos);
 // Strength 1200 snaps the panel so that this world position sits at its origin. flipPage uses 12
 // for a slow slide.
 SpringPanel.Begin(itemParent.gameObject,-v, 1200f);
		
 }
 
 
 /// <summary>
 /// currentPage is 1-based and runs from 1 to pageCnt. At either end the call does nothing.
 /// </summary>
 public  void flipPage(bool usenext, int pageCnt, ref int currentPage )
 {
  if(usenext)
  {
  if(currentPage<pageCnt )
  {
  	currentPage++;
  	Vector3 v=itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pages[currentPage-1].transform.position);
  SpringPanel.Begin(itemParent.gameObject,-v,12f);
  }
  }
  else
  {
  
  if(currentPage>1)
  {
  currentPage--;
  Vector3 v=itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pages[currentPage-1].transform.position);
  SpringPanel.Begin(itemParent.gameObject,-v,12f);
  }
  }
 }
 
 /// <summary>
 /// The index wraps around the party list in both directions.
 /// </summary>
 public void changeBarterer(bool usenext)
 {
  if(usenext)
  {
   currentBarterer++;
   if( currentBarterer>=MCP.cp.ap.character.Count) currentBarterer=0;
  }
  else
  {
   currentBarterer--;
   if( currentBarterer<0 ) currentBarterer=MCP.cp.ap.character.Count-1;
  }
 }

}
