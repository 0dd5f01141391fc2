/*
 * Generic scrolling list widget whose rows are drawn by the DrawItem callback, once per column.
 * Items may carry category headers and per-row height overrides, both keyed by item index. Adding,
 * removing or clearing only sets _needsRefreshed. The next Update then runs Refresh, which repairs
 * the selection and recomputes the visible window, and Draw draws nothing while that flag is set.
 * Update moves the selection with menu up and down, with key repeat while held. It scrolls
 * InventoryLineOffset so the selected row stays inside the window _firstVisibleRow up to
 * _lastVisibleRow, where the last bound is exclusive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using welsalor.common;

namespace Chasm.Menus.UI
{
public class UIListView<T> : UIPanel
{
	private const float keypressHoldTimeoutMax = 0.12f;
	public int Height { get; set; }

	public Color BackgroundColor = Color.Black * 0.8f;
	public Color BorderColor = ColorPalette.UILightBlueText;
	public int CategoryHeight = 18;
	/// <summary>
	/// A header is drawn above the item whose index is its key, and each header adds CategoryHeight
	/// to that row's vertical space.
	/// </summary>
	public Dictionary<int, string> Categories;
	public List<UIListViewColum> Columns = new List<UIListViewColum>();
	public int DetailHeight = 36;
	public ListViewDrawMethod DrawItem;
	public bool FadeLockEnabled = true;
	public int InventoryLineOffset;
	public int ItemHeight = 18;
	public Point Padding = new Point(5, 5);

	/// <summary>
	/// Assigning a new list bypasses _needsRefreshed, so the visible window is only recomputed on a
	/// later Refresh or a navigation step.
	/// </summary>
	public List<T> Items {
		get { return _items; }
		set { _items = value; }
	}

	private List<T> _items = new List<T>();

	/// <summary>
	/// Returns default(T) when the list is empty or SelectedIndex is out of range, so it is safe to
	/// read before Refresh has set the selection.
	/// </summary>
	public T SelectedItem
	{
		get
		{
			if (Items.Count > 0 && SelectedIndex >= 0 && SelectedIndex < Items.Count)
				return Items[SelectedIndex];
			else
				return default(T);
		}
	}

	public Action SelectionChanged;
	public Action<int> Clicked;

	public int ScrollBarWidth = 4;
	public int SelectedIndex = -1;
	public bool ShowBackGround;
	public bool ShowBorder = true;
	public bool ShowColumnBackGround;
	public bool ShowColumns = true;
	public bool ShowHighlight = true;
	public bool ShowRowDetails;
	public bool ShowScrollBar = true;
	public bool ShowArrows;
	public int Width { get; set; }

	private float _currentkeypressHoldTimeout;
	private float _keypressHoldTimeout;
	private int _firstVisibleRow;
	private int _lastVisibleRow;
	private bool _needsRefreshed = true;
	private int CombinedItemHeight;

	public UIListView()
	{
		Categories = new Dictionary<int, string>();
		Enabled = true;
	}

	/// <summary>
	/// The key is the current item count, so the header attaches to the next item added. Calling
	/// this twice with no item in between throws, because Dictionary.Add rejects a duplicate key.
	/// </summary>
	public void AddCategory(string s)
	{
		Categories.Add(_items.Count, s);
		_needsRefreshed = true;
	}

	public void AddColumn(string name, int length, bool hasBorder)
	{
		Columns.Add(new UIListViewColum(name, length, hasBorder));
	}

	public void AddItem(T item)
	{
		_items.Add(item);
		_needsRefreshed = true;
	}

	public void AddItem(T item, int height)
	{
		_items.Add(item);
		// The key is the index of the item just added; Clear and Remove are the methods here that
		// remove or shift these entries.
		RowHeights.Add(_items.Count - 1, height);
		_needsRefreshed = true;
	}

	public Dictionary<int, int> RowHeights = new Dictionary<int, int>();

	public void Clear()
	{
		_items.Clear();
		Categories.Clear();
		RowHeights.Clear();
		_needsRefreshed = true;
	}

	public void Close()
	{
		Active = false;
	}

	/// <summary>
	/// The window starts at the scroll offset. Its exclusive end is the first row that no longer
	/// fits in Height, capped at the item count.
	/// </summary>
	private void RefreshVisibleIndexes()
	{
		_firstVisibleRow = InventoryLineOffset;
		_lastVisibleRow = GetLastIndex(_firstVisibleRow);
		if (_lastVisibleRow > Items.Count)
			_lastVisibleRow = Items.Count;
	}

	/// <summary>
	/// Walks the visible rows the same way Draw does, adding DetailHeight for the detailed selected
	/// row and ItemHeight for every other row. It returns where DrawItem would receive that row, or
	/// null if the index lies outside the window or below the bottom edge.
	/// </summary>
	public Vector2? GetItemPostion(int index)
	{
		Vector2 position = RelativePosition;
		float bottom = (float)this.Height + position.Y - 2f;
		Vector2 drawPosition = new Vector2(position.X + 4f, position.Y + (float)this.GetStartY());

		if (_firstVisibleRow >= 0)
		{
			for (int i = _firstVisibleRow; i < _lastVisibleRow; i++)
			{
				// An item equal to default(T), such as null for reference types, never gets the
				// taller detail row.
				bool isEmpty = EqualityComparer<T>.Default.Equals(this.Items[i], default(T));
				bool showDetail = this.SelectedIndex == i && this.ShowRowDetails && !isEmpty;
				float offsetX = 0f;
				if (index == i)
				{
					float x = drawPosition.X + offsetX + (float)this.Padding.Y;
					float y = drawPosition.Y - 1f + (float)this.Padding.Y;
					return new Vector2?(new Vector2(x, y));
				}
				if (showDetail)
					drawPosition.Y += this.DetailHeight;
				else
					drawPosition.Y += this.ItemHeight;
				if (drawPosition.Y >= bottom)
					break;
			}
		}
		return null;
	}

	/// <summary>
	/// A selection of -1 or past the end is reset to 0 and the list is scrolled to the top. With an
	/// empty list, 0 is still out of range, so every Refresh fires SelectionChanged again.
	/// </summary>
	public void Refresh()
	{
		if (this.SelectedIndex == -1 || this.SelectedIndex >= this._items.Count)
		{
			this.InventoryLineOffset = 0;
			this.SelectedIndex = 0;
			if (this.SelectionChanged != null)
				this.SelectionChanged();
		}
		this.CombinedItemHeight = this.GetItemHeights();
		this.RefreshVisibleIndexes();
	}

	/// <summary>
	/// Sums every row's height plus its category header. The scroll bar divides this total by the
	/// item count to get an average row height.
	/// </summary>
	private int GetItemHeights()
	{
		int total = 0;
		for (int i = 0; i < this._items.Count; i++)
		{
			bool isEmpty = EqualityComparer<T>.Default.Equals(this.Items[i], default(T));
			bool showDetail = this.SelectedIndex == i && this.ShowRowDetails && !isEmpty;
			int rowHeight = showDetail ? this.DetailHeight : this.ItemHeight;
			if (this.Categories.ContainsKey(i))
				total += this.CategoryHeight;
			if (this.RowHeights.ContainsKey(i))
				rowHeight = this.RowHeights[i];
			total += rowHeight;
		}
		return total;
	}

	/// <summary>
	/// IndexOf is read before Remove because the row-height keys must be shifted relative to the
	/// removed position. Both calls act on the first matching item, so duplicates stay consistent.
	/// Example: removing index 2 drops key 2 and moves keys 3 and 4 down to 2 and 3.
	/// </summary>
	public void Remove(T item)
	{
		int index = this.Items.IndexOf(item);
		if (this.Items.Remove(item))
		{
			List<KeyValuePair<int, int>> entries = this.RowHeights.ToList();
			this.RowHeights.Clear();
			foreach (KeyValuePair<int, int> pair in entries)
			{
				if (pair.Key != index)
					this.RowHeights.Add(pair.Key > index ? pair.Key - 1 : pair.Key, pair.Value);
			}
		}
		this._needsRefreshed = true;
	}

	public delegate void ListViewDrawMethod(UIListView<T> listview, int index, SpriteBatch sb, T type, Vector2 position, int column, bool isDetail, float alpha);

	/// <summary>
	/// Returns the first row from first onwards whose bottom edge passes Height. Example: Height
	/// 100, start 17 and rows of 18 give bottoms 35, 53, 71, 89 and 107, so it returns 4 and rows 0
	/// to 3 are shown. It returns Items.Count if every row fits.
	/// </summary>
	private int GetLastIndex(int first)
	{
		int y = this.GetStartY();
		for (int i = first; i < this.Items.Count; i++)
		{
			bool isEmpty = EqualityComparer<T>.Default.Equals(this.Items[i], default(T));
			bool showDetail = (float)this.SelectedIndex == (float)i && this.ShowRowDetails && !isEmpty;
			int rowHeight = showDetail ? this.DetailHeight : this.ItemHeight;
			if (this.Categories.ContainsKey(i))
				y += this.CategoryHeight;
			if (this.RowHeights.ContainsKey(i))
				rowHeight = this.RowHeights[i];
			y += rowHeight;
			if (y > this.Height)
				return i;
		}
		return this.Items.Count;
	}

	/// <summary>
	/// With a column header shown this gives 14 + 3 = 17, leaving room for the 12-pixel header and
	/// its separator line. Without columns it gives 14 - 15 + 3 = 2.
	/// </summary>
	private int GetStartY()
	{
		int startY = 14;
		if (Columns.Count == 0 || ShowColumns == false)
			startY -= 15;
		return startY + 3;
	}

	public override void Update(float elapsedTime, bool focused)
	{
		base.Update(elapsedTime, focused);
		// The pending refresh runs before the Active and Enabled checks, so a hidden or disabled
		// list is still brought up to date.
		if (_needsRefreshed)
		{
			Refresh();
			_needsRefreshed = false;
		}

		if (!Active || !Enabled)
			return;

		// Lists of zero or one item return here, before the hold timers are reset at the end of
		// the method.
		_keypressHoldTimeout = _keypressHoldTimeout - elapsedTime;

		if (Items.Count <= 1)
			return;

		// && binds tighter than ||, so a fresh press always moves the selection, while a held key
		// moves it only once the countdown has run out.
		if (GlobalShare.InputState.MenuDown || GlobalShare.InputState.MenuDownHold && _keypressHoldTimeout <= 0f)
		{
			// The repeat interval is passed through Utility.HeadToFloat and copied into the
			// countdown, so the gap between repeats can change while the key stays down.
			_currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout, 0.08f, 0.006f);
			_keypressHoldTimeout = _currentkeypressHoldTimeout;

			SelectedIndex++;

			if (SelectedIndex >= Items.Count)
			{
				SelectedIndex = 0;
				InventoryLineOffset = 0;
			}

			// Scrolls one row at a time, recomputing the window each time, until the selection
			// sits before the exclusive end. This also handles rows taller than one step.
			if (SelectedIndex >= _lastVisibleRow)
			{
				do
				{
					InventoryLineOffset++;
					RefreshVisibleIndexes();
				} while (SelectedIndex > _lastVisibleRow - 1);
			}
			else
				RefreshVisibleIndexes();

			if (SelectionChanged != null)
				SelectionChanged();
			if (Items.Count > 0)
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0f);
		}
		else if (GlobalShare.InputState.MenuUp || GlobalShare.InputState.MenuUpHold && _keypressHoldTimeout <= 0f)
		{
			_currentkeypressHoldTimeout = Utility.HeadToFloat(_currentkeypressHoldTimeout, 0.08f, 0.006f);
			_keypressHoldTimeout = _currentkeypressHoldTimeout;

			SelectedIndex--;

			// Wrapping to the last item restarts from offset 0 and scrolls down until that item
			// fits.
			if (SelectedIndex < 0)
			{
				SelectedIndex = Items.Count - 1;
				InventoryLineOffset = 0;

				while (SelectedIndex > _lastVisibleRow - 1)
				{
					InventoryLineOffset++;
					RefreshVisibleIndexes();
				}
			}

			// Stepping above the top row scrolls up by exactly one row.
			if (SelectedIndex < InventoryLineOffset)
				InventoryLineOffset--;

			if (SelectionChanged != null)
				SelectionChanged();
			if (Items.Count > 0)
				SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0f);

			// If the new top row's predecessor starts a category, the list scrolls up one more
			// row.
			if (SelectedIndex == InventoryLineOffset && Categories.ContainsKey(SelectedIndex - 1))
				InventoryLineOffset--;

			RefreshVisibleIndexes();
		}

		// Releasing both keys restores a first-repeat delay of about 0.3 seconds and a repeat
		// interval of 0.12 seconds.
		if (!GlobalShare.InputState.MenuDownHold && !GlobalShare.InputState.MenuUpHold)
		{
			_keypressHoldTimeout = 0.29999998f;
			_currentkeypressHoldTimeout = keypressHoldTimeoutMax;
		}
	}

	/// <summary>
	/// The bar's share of the track is the number of average-height rows that fit, divided by the
	/// item count. Its top is placed by InventoryLineOffset divided by the item count. Example:
	/// Height 100, start 17 and ten rows of 18 give a track of 83. That fits 4 rows, so the bar is
	/// floor(83 × 0.4) = 33. At offset 3 the bar starts 24 pixels into the track.
	/// </summary>
	private Rectangle GetScrollBarRectangle(int positionX, int positionY)
	{
		int itemCount = Items.Count;
		int drawableHeight = Height - positionY;
		int combinedItemHeight = CombinedItemHeight / itemCount;
		int barHeight = (int)Math.Floor(drawableHeight * ((float)(drawableHeight / combinedItemHeight) / (float)itemCount));

		// The bar is clamped between 4 pixels and the full track. Its top is capped so the bar
		// ends 1 pixel above the track's bottom.
		if (barHeight > drawableHeight)
			barHeight = drawableHeight;
		else if (barHeight < 4)
			barHeight = 4;

		int barPosition = (int)RelativePosition.Y + positionY + (int)((float)drawableHeight * ((float)InventoryLineOffset / (float)itemCount));
		int barLimit = (int)RelativePosition.Y + (positionY - 1) + drawableHeight - barHeight;

		if (barPosition > barLimit)
			barPosition = barLimit;

		return new Rectangle(positionX + Width - (ScrollBarWidth - 1), barPosition, ScrollBarWidth, barHeight);
	}

	/// <summary>
	/// Height needed to show every row without scrolling, with 1 extra pixel per row. Example: with
	/// columns shown and three 18-pixel rows, the result is 17 + 3 × 19 = 74.
	/// </summary>
	public int CalcFullHeight()
	{
		int height = GetStartY();

		for (int i = 0; i < Items.Count; i++)
		{
			bool isEmpty = EqualityComparer<T>.Default.Equals(Items[i], default(T));

			bool showDetail = (float)SelectedIndex == i && ShowRowDetails && !isEmpty;

			int rowHeight = showDetail ? DetailHeight : ItemHeight;

			if (RowHeights.ContainsKey(i))
				rowHeight = RowHeights[i];

			if (Categories.ContainsKey(i))
				rowHeight += CategoryHeight;

			height += rowHeight + 1;
		}

		return height;
	}

	public override void Draw(SpriteBatch spriteBatch, float opacity)
	{
		base.Draw(spriteBatch, opacity);
		Vector2 position = RelativePosition;
		float alpha = opacity;

		if (alpha <= 0f)
			return;

		// Nothing is drawn, not even the border, until Update has run a pending Refresh, because
		// the visible window may be stale.
		if (_needsRefreshed)
			return;

		if (ShowBackGround)
		{
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X - 1, (int)position.Y + 1, Width + 3, Height - 1), BackgroundColor * opacity);
		}

		Color border = BorderColor * alpha;
		Color white = ColorPalette.UIWhite * alpha;

		if (ShowBorder || GlobalShare.Debug)
		{
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X - 2, (int)position.Y + 1, 1, Height - 1), border); // Left
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X - 1, (int)position.Y, Width + 3, 1), border); // Top
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X + Width + 2, (int)position.Y + 1, 1, Height - 1), border); // Right
			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X - 1, (int)position.Y + Height, Width + 3, 1), border); // Bottom
		}

		// Column names are drawn at running x offsets built from each column's Length. A divider
		// is drawn to the left of every column after the first whose DrawBorder is set.
		if (Columns.Count > 0 && ShowColumns)
		{
			if (ShowColumnBackGround)
				spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X - 1, (int)position.Y + 1, Width + 3, 12), ColorPalette.UIBlueOutlines * alpha);

			spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)position.X - 1, (int)position.Y + 13, Width + 3, 1), border);

			float columnOffset = 0f;

			for (int i = 0; i < Columns.Count; i++)
			{
				float columnX = RelativePosition.X + columnOffset;
				float columnY = RelativePosition.Y + 1f;
				spriteBatch.DrawString(GlobalShare.Font_Regular, Columns[i].Name, new Vector2(columnX + 2f, columnY + 1f), white);

				if (i != 0 && Columns[i].DrawBorder)
					spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle((int)columnX - 1, (int)columnY, 1, 12), border);
				columnOffset += Columns[i].Length;
			}
		}
		int startY = GetStartY();
		Vector2 drawPosition = new Vector2(position.X + 4f, position.Y + (float)startY);

		if (_lastVisibleRow > Items.Count)
			_lastVisibleRow = Items.Count;

		float bottom = Height + position.Y - 2f;
		// The scroll bar appears only when rows are hidden above or below the window.
		bool enableScrolling = ShowScrollBar && (_firstVisibleRow != 0 || _lastVisibleRow < Items.Count);

		if (enableScrolling)
		{
			spriteBatch.Draw(GlobalShare.WhitePixel, GetScrollBarRectangle((int)position.X, startY), border);
		}

		// A disabled list caps the alpha of its rows at 0.5. The border, header and scroll bar
		// above are already drawn at full opacity.
		if (!Enabled && alpha >= 0.5f)
			alpha = 0.5f;

		if (_firstVisibleRow >= 0)
		{
			for (int j = _firstVisibleRow; j < _lastVisibleRow; j++)
			{
				bool isEmpty = EqualityComparer<T>.Default.Equals(Items[j], default(T));
				bool showDetail = SelectedIndex == j && ShowRowDetails && !isEmpty;
				int rowHeight = showDetail ? DetailHeight : ItemHeight;
				if (RowHeights.ContainsKey(j))
					rowHeight = RowHeights[j];
				// The header is drawn before the highlight and pushes the row down, so the
				// highlight covers only the item and not its header.
				if (Categories.ContainsKey(j))
				{
					Extensions.DrawString(spriteBatch, GlobalShare.Font_Large_Bold, Categories[j], drawPosition, ColorPalette.UILightBlueText * alpha * 0.6f, ColorPalette.TextShadowColor * alpha);
					drawPosition.Y += CategoryHeight;
				}
				if (SelectedIndex == j && ShowHighlight)
				{
					// The highlight leaves room for the scroll bar when one is shown. When
					// enabled, its outline pulses between UIRed and UIRed2 with |sin(5t)|, which
					// repeats about every 0.63 seconds.
					int highlightWidth = Width - (ScrollBarWidth + 5);
					if (!enableScrolling)
						highlightWidth = Width - 1;
					int highlightY = (int)drawPosition.Y - 1;
					int highlightX = (int)position.X + 1;
					Color color;
					if (Enabled)
					{
						double pulse = Math.Abs(Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 5.0));
						color = Color.Lerp(ColorPalette.UIRed, ColorPalette.UIRed2, (float)pulse) * alpha;
					}
					else
						color = ColorPalette.UIRed * alpha;
					spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 1, highlightY, highlightWidth + 2, rowHeight), ColorPalette.UIRed * alpha);
					spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 2, highlightY + 1, 1, rowHeight - 1), color);
					spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 1, highlightY, highlightWidth + 2, 1), color);
					spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX + highlightWidth + 1, highlightY + 1, 1, rowHeight - 1), color);
					spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(highlightX - 1, highlightY + rowHeight, highlightWidth + 2, 1), color);
				}
				float itemOffset = 0f;

				// DrawItem is called once per column, with the column index and the left edge of
				// that column. With no columns it is called once with column 0.
				if (Columns.Count > 0)
				{
					for (int k = 0; k < Columns.Count; k++)
					{

						float x		= drawPosition.X + itemOffset + Padding.X;
						float y		= drawPosition.Y - 1f + Padding.Y;

						DrawItem(this, j, spriteBatch, Items[j], new Vector2(x, y), k, showDetail, alpha);
						itemOffset += Columns[k].Length;

					}
				}
				else
				{

					float x		= drawPosition.X + itemOffset + Padding.X;
					float y		= drawPosition.Y - 1f + Padding.Y;

					DrawItem(this, j, spriteBatch, Items[j], new Vector2(x, y), 0, showDetail, alpha);
				}
				drawPosition.Y += rowHeight;
				if (drawPosition.Y >= bottom)
					break;
				// When the next item is outside the window but starts a category, its header is
				// still drawn below the last visible row.
				int nextIndex = j + 1;
				if (nextIndex >= _lastVisibleRow && nextIndex < Items.Count && Categories.ContainsKey(nextIndex))
				{
					Extensions.DrawString(spriteBatch, GlobalShare.Font_Large_Bold, Categories[nextIndex], drawPosition, ColorPalette.UILightBlueText * alpha * 0.6f, ColorPalette.TextShadowColor * alpha);
					drawPosition.Y += CategoryHeight;
				}
				if (drawPosition.Y >= bottom)
					break;
			}
		}
	}
} // End of class
} // End of namespace
