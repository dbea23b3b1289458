/*
 * Fills paged trade panels with item views, 14 per page, and pages through them by springing a
 * draggable panel. It also tracks which party member is bartering, wrapping at the party size. The
 * panel, prefab and page transforms are given once at construction and reused on every fill.
 */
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
	
 
	/// <summary>
	/// Bartering starts at party member 0, with maxBarter 50 and barterCount 3.
	/// </summary>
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
	foreach( Transform page in pages)
	{
	ItemTradeView[] views=page.GetComponentsInChildren<ItemTradeView>(true);
	for( int e=0; e<views.Length; e++ )
	{
			// DestroyImmediate removes the old views at once, so fillItems can add new ones in the
			// same frame without the stale ones being laid out.
			UnityEngine.Object.DestroyImmediate(views[e].gameObject);
	}
	}
	itemParent.ResetPosition();
 }
 
 /// <summary>
 /// Example: 30 items fill pages 0 and 1 and put 2 on page 2, giving 3 pages. With 28 items,
 /// pageIndex reaches 2 and is stepped back, giving 2 pages. pages needs at least itemCount/14 + 1
 /// entries, or the page switch indexes past the list.
 /// </summary>
 public void fillItems(ItemSet theitems, ITrader trader )
 {
 	clearPages();
 	
  int itemsPerPage=14;
  var itemCount=0;
  var pageIndex=0;
  GameObject go;		
  Transform cur=pages[pageIndex];
		foreach( ItemSet.ItemEntry it in theitems.entry)
		{
		go=NGUITools.AddChild(cur.gameObject,itemPrefab);
		var iv=go.GetComponent<ItemTradeView>();
		iv.SetItem(it);
		iv.tr=trader;
		itemCount++;
		// A full page is laid out as soon as it fills; only the last page is laid out after the
		// loop.
		if( (itemCount%itemsPerPage)==0 )
		{
		cur.GetComponent<CSUITable>().Reposition();
		if( go.GetComponent<UIPanel>() != null ) Debug.Log("Panel after Reposition");
		pageIndex++;
		cur=pages[pageIndex];
		}
		
       if( Mathf.Abs(itemParent.bounds.center.x)>5000 ) Debug.Log("Exceeding bounds at item "+itemCount);
		}
		
		if( (itemCount%itemsPerPage)==0) pageIndex--;
		trader.setPageCount(pageIndex+1);
		
       if( Mathf.Abs(itemParent.bounds.center.x)>5000 ) Debug.Log("Exceeding bounds before reposition");		
		
		cur.GetComponent<CSUITable>().Reposition();
       if( Mathf.Abs(itemParent.bounds.center.x)>5000 ) Debug.Log("Exceeding bounds after reposition");		
       
		itemParent.ResetPosition();
		forcePagePos(pages[0].position);
		
		// The clip center's y is pinned at -80 after each fill.
		Vector4 clip=itemParent.panel.clipRange;
		clip.y=-80f;
		itemParent.panel.clipRange=clip;

 }
 
 /// <summary>
 /// Springs the panel so that pos ends up at the panel's origin, using a strong spring so the jump
 /// is nearly instant.
 /// </summary>
 public void forcePagePos(Vector3 pos)
 {
 var v=itemParent.transform.worldToLocalMatrix.MultiplyPoint3x4(pos);
 SpringPanel.Begin(itemParent.gameObject,-v, 1200f);
		
 }
 
 
 /// <summary>
 /// currentPage counts from 1 and maps to pages[currentPage-1]. Moves stop at 1 and at pageCnt,
 /// using a softer spring than forcePagePos.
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
 /// Steps through the party indices with wraparound: from the last member, next gives 0, and from
 /// 0, previous gives the last.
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
