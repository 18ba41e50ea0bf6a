using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Wrap grid content.
/// Assumption: The scrollview is INFINITE HORIZONTAL OR VERTICAL Scroll. Other kind of scroll won't make sense for this script.
/// </summary>
[AddComponentMenu("NGUI/Interaction/Wrap Grid Content")]
public class UIWrapGridContent : MonoBehaviour {
	/// <summary>
	/// Absolute item index used by the "Scroll To TargetIndex" context menu action.
	/// </summary>
	public int ScrollTargetIndex = 0;

	/// <summary>
	/// Item count passed to ScrollToDeltaIndex by its context menu action; negative values scroll
	/// the other way.
	/// </summary>
	public int ScrollDeltaIndex = 0;
	
	/// <summary>
	/// Items are only repositioned when their computed index lies in [minIndex, maxIndex); maxIndex
	/// is exclusive.
	/// </summary>
	public int minIndex = 0;
	public int maxIndex = 0;

	public delegate void OnInitializeItem (GameObject go, int wrapIndex, int realIndex);
	public OnInitializeItem onInitializeItem;

	/// <summary>
	/// Zero means take the size from the grid cell width or height in Awake; the fallback only runs
	/// when a UIGrid is present.
	/// </summary>
	public int itemSize = 100;

	public  bool cullContent = true;
    
    /// <summary>
    /// Overwritten from UIGrid.maxPerLine in Awake, with 0 treated as 1 so later divisions and
    /// modulos by it stay defined.
    /// </summary>
    public int GridColumns = 1;

	Transform mTrans;
	UIPanel mPanel;
	UIScrollView mScroll;
	bool mHorizontal = false;
    public UIGrid mGrid;
	bool mFirstTime = true;

	List<Transform> mChildren = new List<Transform>();

	/// <summary>
	/// Initialize everything and register a callback with the UIPanel to be notified when the clipping region moves.
	/// </summary>
     protected virtual void Awake() 
    {

       // The grid must sit on this same object; without it orientation stays vertical and
       // WrapContent throws.
       mGrid = GetComponent<UIGrid>();

		if(mGrid!=null)
		{
             GridColumns = mGrid.maxPerLine;

			// store the orientation
			switch(mGrid.arrangement)
			{
			case UIGrid.Arrangement.Horizontal:
				mHorizontal = true;
				break;
			case UIGrid.Arrangement.Vertical:
				mHorizontal = false;
				break;
			}

            // UIGrid uses maxPerLine 0 for an unlimited line, which here would divide by zero in
            // every index calculation.
            if(GridColumns==0)
            {
                GridColumns=1;
            }

            if(itemSize==0)
            {
                if(mHorizontal)
                {
                    itemSize = (int)mGrid.cellWidth;
                }
                else
                {
                    itemSize= (int)mGrid.cellHeight;
                }
            }
		}

		// Children must be sorted and cached before the first wrap; the clip-move callback is
		// hooked only after that.
		SortBasedOnScrollMovement();
		WrapContent();

	    // This replaces any other onClipMove handler on the panel rather than adding to it.
	    if (mScroll != null) mScroll.GetComponent<UIPanel>().onClipMove = OnMove;
		
		mFirstTime = false;
    }

	protected virtual void OnMove(UIPanel panel) { WrapContent(); }
	
	/// <summary>
	/// Immediately reposition all children.
	/// </summary>
	public void SortBasedOnScrollMovement ()
	{
		if (!CacheScrollView())
		{
			Debug.Log("Unable to cache the scroll view!!!");
			return;
		}
	
		// First get all children
		mChildren.Clear();

		for (int i = 0; i < mTrans.childCount; ++i)
			mChildren.Add(mTrans.GetChild(i));

		// Sort the list of children so that they are in order
		if (mHorizontal)
        {
			mChildren.Sort(UIGrid.SortHorizontal);
        }
		else
        {
			mChildren.Sort(UIGrid.SortVertical);
        }

		// Reposition reorders the transform children, so the cache is rebuilt afterwards in
		// transform order rather than keeping the sorted list.
		ResetChildPositions();

	}

	/// <summary>
	/// Alphabetically sort.
	/// </summary>
	public void SortAlphabetically ()
	{
		if (!CacheScrollView()) {
			Debug.Log("Unable to cache the scrollview!!!");
			return;
		}
		// First get all children
		mChildren.Clear();

		for (int i = 0; i < mTrans.childCount; ++i)
			mChildren.Add(mTrans.GetChild(i));

		// Sort the list of children so that they are in order
		mChildren.Sort(UIGrid.SortByName);

		ResetChildPositions();
	}

	/// <summary>
	/// Cache all required values at runtime.
	/// </summary>
	protected bool CacheScrollView ()
	{
		mTrans = transform;
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
		// Assumes a UIPanel exists in a parent; the method always returns true, so the caller's
		// failure branch never runs.
		mScroll = mPanel.GetComponent<UIScrollView>();

		return true;
	}

	/// <summary>
	/// Immediately reposition all children and refresh the cached child list.
	/// </summary>
	void ResetChildPositions ()
	{
        if (mGrid != null)
        {
            mGrid.Reposition();
        }


		mChildren.Clear();

		for (int i = 0; i < mTrans.childCount; ++i)
			mChildren.Add(mTrans.GetChild(i));
	}

    /// <summary>
    /// Wraps the content vertically, when the scroll motion is vertical.
    /// </summary>
    /// <returns><c>true</c>, if content was wrapped, <c>false</c> otherwise.</returns>
	public bool WrapContentScrollMovementVertical ()
	{
		// Half the length covered by the recycled children, e.g. itemSize 100, 1 column, 8
		// children gives 400.
		float extents = itemSize / (float)GridColumns * mChildren.Count * 0.5f;

		Vector3[] corners = mPanel.worldCorners;

		for (int i = 0; i < 4; ++i)
		{
			Vector3 v = corners[i];
			v = mTrans.InverseTransformPoint(v);
			corners[i] = v;
		}
        
		// Centre of the panel clip area in this object's local space, from the opposite corners 0
		// and 2.
		Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
		bool allWithinRange = true;

		float ext2 = extents * 2f;
        
			// Wrap all the objects
			for (int i = 0, imax = mChildren.Count; i < imax; ++i)
			{
				Transform t = mChildren[i];
				float distance = t.localPosition.y - center.y;

				// A child further than half the span from the centre is moved a full span to the
				// other side to reappear at the far edge.
				if (distance < -extents)
					allWithinRange &= WrapContentUpdateItem( t, i, ext2);
				else if (distance > extents)
					allWithinRange &= WrapContentUpdateItem( t, i, -ext2);
			}

        
		return allWithinRange;
	}

    bool WrapContentUpdateItem (Transform t, int i ,float extendOffset)
    {
        
        Vector3 v = t.localPosition;
        
        v.y += (extendOffset);
        
        // Y grows downward as rows go on, so the index is negated; e.g. y -300 with itemSize 100
        // and 1 column gives index 3.
        int realIndex = -Mathf.RoundToInt(v.y/(itemSize/(float)GridColumns))   + (i%GridColumns);
        bool allWithinRange = minIndex <= realIndex && realIndex < maxIndex;
        
		if (allWithinRange)
        {
            t.localPosition = v;
			UpdateItem(t, i);
			t.name = realIndex.ToString("000");
        }
        
        
        return allWithinRange;
    }

    /// <summary>
    /// Wrap contents (only scroll movement is supported) horizontally
    /// </summary>
    /// <returns><c>true</c>, if wrapping content was scroll movement horizontaled, <c>false</c> otherwise.</returns>
	public bool WrapContentScrollMovementHorizontal ()
	{
		float extents = itemSize / GridColumns * mChildren.Count * 0.5f;

		Vector3[] corners = mPanel.worldCorners;


		for (int i = 0; i < 4; ++i)
		{
			Vector3 v = corners[i];
			v = mTrans.InverseTransformPoint(v);
			corners[i] = v;
		}

        
		Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
		bool allWithinRange = true;

		float ext2 = extents * 2f;

		float minT = corners[0].x - itemSize;
		float maxT = corners[2].x + itemSize;


		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			Transform t = mChildren[i];
			float distance = t.localPosition.x - center.x;
			
			if (distance < -extents)
			{
                Vector3 v = t.localPosition;
                
				v.x += ext2;
								distance = v.x - center.x;
                
				// The same span-based shift as the vertical case, along x; e.g. x 500, itemSize
				// 100, 1 column gives index 5.
				int realIndex=Mathf.RoundToInt(v.x/(itemSize/GridColumns)) + (i%GridColumns);
                bool canShow = minIndex <= realIndex && realIndex < maxIndex;
				if (canShow)
				{

						int rightPos = i % GridColumns;
                           t.localPosition = v;
					UpdateItem(t, i);
					t.name = realIndex.ToString("000");
				}
				else
				{

					allWithinRange = false;
				}
				
			}
			else if (distance > extents)
			{

                Vector3 v = t.localPosition;
                v.x -= ext2;
                
                distance = v.x - center.x;

				int realIndex = Mathf.RoundToInt(v.x/(itemSize/GridColumns)) + (i%GridColumns);

				bool canShow = minIndex <= realIndex && realIndex < maxIndex;
				if (canShow)
				{
					t.localPosition = v;
					UpdateItem(t, i);
					t.name =  realIndex.ToString("000");
				}
				else
				{
					allWithinRange = false;
				}
			
			}
		}

		return allWithinRange;
        
	
	}
	
	/// <summary>
	/// Whene the scroll view moves, this routine is called.
	/// </summary>
	public void WrapContent ()
	{

        
		if (mChildren.Count == 0) return;


		bool allWithinRange = true;

		if (mHorizontal)
		{
			if (mScroll.movement == UIScrollView.Movement.Horizontal)
			{
				allWithinRange = WrapContentScrollMovementHorizontal();
			}
			else if (mScroll.movement == UIScrollView.Movement.Vertical)
			{
				allWithinRange = WrapContentScrollMovementVertical();
			}
			else
			{
				throw new System.Exception("Unimplemented for 2 ways scrolling");
			}
		}
		else
		{
			throw new System.Exception("Unimplemented for vertical arrangement");
		}

		// When some item fell outside [minIndex, maxIndex), the scroll view is made to spring back
		// inside the panel so empty space cannot be revealed.
		mScroll.restrictWithinPanel = !allWithinRange;
        
	}
	
	void OnValidate()
	{
		// Keeps the range non-empty or zero-length in the inspector; the second check can no
		// longer fire after the first.
		if (maxIndex < minIndex) maxIndex = minIndex;
		if (minIndex > maxIndex) maxIndex = minIndex;
	}

    
	/// <summary>
	/// Updates the item.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="index">Index.</param>
	protected virtual void UpdateItem (Transform item, int index)
	{
		if (onInitializeItem != null)
        {
            int realIndex = 0;
        
            
			if (mHorizontal)
            {
                // The horizontal index uses the full itemSize, the row index uses the cell height;
                // e.g. x 200, y -100, itemSize 100, cellHeight 100, 3 columns gives 2 + 1*3 = 5.
                int horzIndex = Mathf.RoundToInt(item.localPosition.x / itemSize);
                
                int vertIndex = -Mathf.RoundToInt(item.localPosition.y / (int)mGrid.cellHeight);

                realIndex = horzIndex + vertIndex * GridColumns;

            }
            else
            {
                throw new System.Exception("Unimplemented!!!");
            }

            onInitializeItem(item.gameObject, index, realIndex);
        
        }

  
	}
	
	/// <summary>
	/// Scroll to delta index.
	///  Will support only horizontal or vertical, not both.
	/// </summary>
	/// <param name="deltaIndex">Delta index.</param>
	public void ScrollToDeltaIndex(int deltaIndex)
	{
		if (mScroll != null) 
        {
			
			// Later items come into view as content moves left (x falls) or up (y grows), so the
			// vertical motion takes the opposite sign.
			float scrollAmount = -itemSize *  deltaIndex;
			
			Vector3 relativeMotion = new Vector3();

            if (mScroll.movement == UIScrollView.Movement.Vertical)
            {
                    relativeMotion.y = -scrollAmount;
            }
                else if (mScroll.movement == UIScrollView.Movement.Horizontal)
                {
				 	relativeMotion.x = scrollAmount;
                }
			mScroll.MoveRelative(relativeMotion);

			// Re-sorts and re-wraps right away so items are reassigned without waiting for the
			// clip-move callback.
			SortBasedOnScrollMovement();
			WrapContent();


		}

	}


    /// <summary>
    /// Positions the children for the absolute index and returns the relative scroll motion needed to reach it.
    /// </summary>
    /// <param name="absoluteIndex">Absolute index.</param>
    public Vector3 GetAbsoluteIndexPosition(int absoluteIndex)
    {
        if (mScroll != null)
        {
			float extents = itemSize / GridColumns * mChildren.Count * 0.5f;
			
			Vector3[] corners = mPanel.worldCorners;
			
			for (int i = 0; i < 4; ++i)
			{
				Vector3 v = corners[i];
				v = mTrans.InverseTransformPoint(v);
				corners[i] = v;
			}

        Vector3 botRight = corners[3] - corners[0];
        
        
        Vector3 topLeft = corners[1] - corners[0];

        Vector2 myPanelSize = new Vector2(botRight.x, topLeft.y);
        
        int clampedAbsoluteIndex = absoluteIndex;
        
        if(GridColumns == 1)
        {
            // Single column: stop early enough that the last recycled child still maps to an index
            // below maxIndex.
            clampedAbsoluteIndex = Mathf.Min(absoluteIndex, maxIndex - mChildren.Count/GridColumns);
        }
        else
        {
            int startRowIndex  = absoluteIndex / GridColumns;

            // Multi column: the last start row that still fills the panel; e.g. maxIndex 30, 3
            // columns, panel 400 high, itemSize 100 gives 10 - 4 = 6. The result is a row, not an
            // item.
            int maxChildRow = maxIndex / GridColumns - (int)(myPanelSize.y / itemSize);


            clampedAbsoluteIndex  = Mathf.Min(maxChildRow, startRowIndex);
        }



		float scrollAmount = -itemSize * clampedAbsoluteIndex  ;
		float deductionAmount = 0f;

        
		Vector3 relativeMotion = new Vector3();
        if (mScroll.movement == UIScrollView.Movement.Vertical)
        {
                scrollAmount = -scrollAmount;
				// Vertical content moves up for later rows, so the sign is flipped and the offset
				// taken relative to the current scroll position.
				deductionAmount = scrollAmount - mScroll.transform.localPosition.y;
				relativeMotion.y = deductionAmount;
        }
        else if (mScroll.movement == UIScrollView.Movement.Horizontal)
        {
				deductionAmount = scrollAmount - mScroll.transform.localPosition.x;
				 relativeMotion.x = deductionAmount;
        }
        
		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			int index = clampedAbsoluteIndex  + i;
			
			if (GridColumns >= 1)
			{
				index = (clampedAbsoluteIndex ) * ( GridColumns ) + i;
			}

			// Names are set to zero-padded indices so the SortByName call below puts the children
			// in item order.
			mChildren[i].gameObject.name = index.ToString("000");
			
			Vector3 v = mChildren[i].localPosition;
			int  rightPos = i % GridColumns; 
			int lowPos = i / GridColumns;

			if (mHorizontal)
			{
				if(GridColumns == 1)
				{
					v.x = itemSize * (index);
				}
				else
				{
					v.x = (int)mGrid.cellWidth *  (rightPos)  ; 
				 	v.y = - (int)mGrid.cellHeight * (lowPos) ;
				}
			}
			else
				return Vector3.zero;
				
				mChildren[i].localPosition = v;
				
				UpdateItem(mChildren[i], i);
			}

        mChildren.Sort(UIGrid.SortByName);

		return relativeMotion;
        }
		return Vector3.zero;
    }

	public void ScrollToAbsoluteIndex(int absoluteIndex)
	{
        if (mScroll != null)
        {

			 var relativeMotion =   GetAbsoluteIndexPosition(absoluteIndex);

            mScroll.MoveRelative(relativeMotion);

            // pump events
            {
                // Each WrapContent call moves any child by at most one span, so it is repeated
                // once per span of rows between the start and the target.
                int counter = absoluteIndex / GridColumns;
                int factor = mChildren.Count / GridColumns;

                int numIterations = (counter) / factor;

                for (int i = 0; i < numIterations; ++i)
                    WrapContent();
                
            }

        }

	}

	
	/// <summary>
	/// Serialized action method on delta index particular action value
	/// </summary>
	[ContextMenu("Scroll To Delta Index")]
	public void ScrollToDeltaIndex ()
	{
		ScrollToDeltaIndex( ScrollDeltaIndex);
	}
	
	/// <summary>
	/// Serialized Action method on particular target index.
	/// </summary>
	[ContextMenu("Scroll To TargetIndex")]
	public void ScrollToTargetIndex ()
	{
		 ScrollToAbsoluteIndex( ScrollTargetIndex);
		
	}
	
	/// <summary>
	/// Gets the clipping of the current scroll view.
	/// </summary>
	[ContextMenu("Get clipping size")]
	public void DumpClipping()
	{

		Vector3[] corners = mPanel.worldCorners;

		
		for (int i = 0; i < 4; ++i)
		{
			Vector3 v = corners[i];
			v = mTrans.InverseTransformPoint(v);
			corners[i] = v;
			Debug.Log("Corner:"+i+":"+v);
		}
		
		Vector3 botRight = corners[3] - corners[0];
		
		
		Vector3 topLeft = corners[1] - corners[0];
		
		Vector2 sz = new Vector2(botRight.x, topLeft.y);
				
				
		Debug.Log("size:"+sz);

	}

}
