using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class WrapGridTests : TestScene
	{
		private UIScrollView scroll;
		private UIWrapGridContent wrap;
		private readonly List<string> initialized = new List<string>();

		/// <summary>A scroll view whose panel clips the given region, over a grid of 100x100 cells
		/// holding count items.</summary>
		private GameObject Grid(int count, int perLine, UIScrollView.Movement movement, Vector4 clip, int maxIndex)
		{
			var panel = new GameObject("Panel");
			scroll = panel.AddComponent<UIScrollView>();
			scroll.movement = movement;
			panel.GetComponent<UIPanel>().baseClipRegion = clip;
			var gridObject = new GameObject("Grid");
			gridObject.transform.SetParent(panel.transform);
			gridObject.SetActive(false);
			var grid = gridObject.AddComponent<UIGrid>();
			grid.maxPerLine = perLine;
			grid.cellWidth = grid.cellHeight = 100;
			for (int i = 0; i < count; i++)
				new GameObject("Item" + i).transform.SetParent(gridObject.transform);
			wrap = gridObject.AddComponent<UIWrapGridContent>();
			wrap.itemSize = 0;
			wrap.maxIndex = maxIndex;
			wrap.onInitializeItem = (go, wrapIndex, realIndex) => initialized.Add(go.name + ":" + wrapIndex + ":" + realIndex);
			gridObject.SetActive(true);
			return gridObject;
		}

		private static string Layout(GameObject grid)
		{
			return string.Join(" ", grid.transform.Cast<Transform>().Select(t => t.name + "@" + Mathf.RoundToInt(t.localPosition.x) + "," + Mathf.RoundToInt(t.localPosition.y)));
		}

		[Fact]
		public void AHorizontalRowWrapsItsItemsAsTheViewMovesWithinTheIndexRange()
		{
			// Six cells in one row under a 400 wide view over x 0..400.
			var grid = Grid(6, 0, UIScrollView.Movement.Horizontal, new Vector4(200, 0, 400, 100), 20);
			Assert.Equal("Item0@0,0 Item1@100,0 Item2@200,0 Item3@300,0 Item4@400,0 Item5@500,0", Layout(grid));

			scroll.MoveRelative(new Vector3(-250, 0));
			Assert.Equal("006@600,0 007@700,0 Item2@200,0 Item3@300,0 Item4@400,0 Item5@500,0", Layout(grid));
			Assert.Equal(new[] { "Item0:0:6", "Item1:1:7" }, initialized);
			Assert.False(scroll.restrictWithinPanel);

			scroll.MoveRelative(new Vector3(250, 0));
			Assert.Equal("000@0,0 001@100,0 Item2@200,0 Item3@300,0 Item4@400,0 Item5@500,0", Layout(grid));

			// Before index 0 nothing moves and the view is held inside its content.
			scroll.MoveRelative(new Vector3(200, 0));
			Assert.Equal("000@0,0 001@100,0 Item2@200,0 Item3@300,0 Item4@400,0 Item5@500,0", Layout(grid));
			Assert.True(scroll.restrictWithinPanel);
		}

		[Fact]
		public void AVerticalGridWrapsWholeRowsAndHoldsTheViewWhenARowPassesMaxIndex()
		{
			// Four rows of three cells under a 200 high view centred on y -150; items 0..23.
			var grid = Grid(12, 3, UIScrollView.Movement.Vertical, new Vector4(100, -150, 300, 200), 24);
			for (int step = 0; step < 3; step++)
				scroll.MoveRelative(new Vector3(0, 100));
			Assert.Equal("012@0,-400 013@100,-400 014@200,-400 015@0,-500 016@100,-500 017@200,-500 "
				+ "018@0,-600 019@100,-600 020@200,-600 Item9@0,-300 Item10@100,-300 Item11@200,-300", Layout(grid));
			Assert.Equal("Item0:0:12", initialized[0]);
			Assert.Equal("Item8:8:20", initialized[8]);
			Assert.False(scroll.restrictWithinPanel);

			// Two rows at once: the last row still fits (21..23), the first would be 24..26.
			scroll.MoveRelative(new Vector3(0, 200));
			Assert.Equal("012@0,-400 013@100,-400 014@200,-400 015@0,-500 016@100,-500 017@200,-500 "
				+ "018@0,-600 019@100,-600 020@200,-600 021@0,-700 022@100,-700 023@200,-700", Layout(grid));
			Assert.True(scroll.restrictWithinPanel);
		}

		[Fact]
		public void ScrollingByIndexMovesTheViewAndNamesTheItemsItShows()
		{
			var grid = Grid(6, 0, UIScrollView.Movement.Horizontal, new Vector4(200, 0, 400, 100), 20);
			var panel = scroll.transform;

			wrap.ScrollToDeltaIndex(3);
			Assert.Equal(-300, panel.localPosition.x);
			Assert.Equal("006@600,0 007@700,0 Item2@200,0 Item3@300,0 Item4@400,0 Item5@500,0", Layout(grid));

			wrap.ScrollToAbsoluteIndex(10);
			Assert.Equal(-1000, panel.localPosition.x);
			Assert.Equal("010@1000,0 011@1100,0 012@1200,0 013@1300,0 014@1400,0 015@1500,0", Layout(grid));

			// The last page starts at maxIndex - 6; the motion is counted from where the view is.
			Assert.Equal(-400, wrap.GetAbsoluteIndexPosition(18).x);
			Assert.Equal("014@1400,0 015@1500,0 016@1600,0 017@1700,0 018@1800,0 019@1900,0", Layout(grid));
			Assert.Equal(-1000, panel.localPosition.x);

			// A vertical view moves its content up to show the later rows.
			Grid(12, 3, UIScrollView.Movement.Vertical, new Vector4(100, -150, 300, 200), 24);
			wrap.ScrollToDeltaIndex(1);
			Assert.Equal(100, scroll.transform.localPosition.y);
		}
	}
}
