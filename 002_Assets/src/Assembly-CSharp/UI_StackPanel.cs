/*
 * Shows a list as a grid in a vertical ScrollRect, filling rows left to right and reusing a fixed
 * set of row views while scrolling. SetData destroys the old views and runs PrepareDrawing, which
 * computes the row width and count, sizes the content, creates the pool of rows and binds them to
 * data indices 0 onward. The scroll listener from Awake moves a row that passes the top or bottom
 * threshold by the pool size and redraws it through PlaceRowToId. Every item view's id is the data
 * index it shows, and the bounds checks skip ids past the end of data when placing, drawing and
 * coloring.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(ScrollRect))]
public class UI_StackPanel : MonoBehaviour
{
    #region Fields

    public float horizontalMargin = 2;
    public float verticalMargin = 2;
    public UI_StackPanelItem itemPrefab; 
    public Color defaultColor, selectedColor;
    public bool colorizeSelectedItem = true;

    private bool interactable = true;
    

    #endregion

    #region Public Interactable

    public bool Interactable
    {
        get
        {
            return interactable;
        }
        set
        {
            interactable = value;
            // Disabling the ScrollRect stops scrolling; ItemClicked checks the same flag.
            sr.enabled = interactable;
        }
    }

    public ScrollRect Sr
    {
        get
        {
            return sr;
        }
    }

    #endregion

    #region Private

    private ScrollRect sr;
    public List<UI_StackPanelItemData> data;
    List<List<UI_StackPanelItem>> items = new List<List<UI_StackPanelItem>>();
    int selectedId = -1;
    private float width = 0;
    private float height = 0;
    /// <summary>
    /// Items per row, derived from the content width.
    /// </summary>
    private int rowSize = 0;
    private int rowAmount = 0;
    /// <summary>
    /// Thresholds in viewport terms: min is half an item above the top, max half an item below the
    /// bottom.
    /// </summary>
    private float min, max;
    /// <summary>
    /// Previous verticalNormalizedPosition, used to tell the scroll direction.
    /// </summary>
    private float lastNormalizedPos = 0;
    /// <summary>
    /// Y of the first row, e.g. prefab height 80 and margin 2 give -42.
    /// </summary>
    private float startYPos = 0;
    /// <summary>
    /// Pool size computed in PrepareDrawing, also the id step when a row is recycled.
    /// </summary>
    private int totalItemAmount = 0;
    private float itemHeight = 0;
    private bool init = false;

    #endregion


    /// <summary>
    /// Per-entry data; DrawItem fills a view with the entry, given whether it is selected and its
    /// index.
    /// </summary>
    public abstract class UI_StackPanelItemData
    {
        public abstract void DrawItem( UI_StackPanelItem item, bool isSelected, int index );
    }
    public delegate void ItemSelected( UI_StackPanelItemData data );
    public event ItemSelected onItemSelected;

    public UI_StackPanelItemData SelectedItemData
    {
        get
        {
            // SetData resets selectedId to -1, so nothing is selected after new data.
            if (selectedId < 0)
                return null;

            return data[selectedId];
        }
    }

    public float FullHeight
    {
        get
        {
            // Rows times row pitch, without the extra top margin the content height has; e.g. 10
            // items, 4 per row, height 80 and margin 2 give 3 * 82 = 246.
            return Mathf.Ceil((float)data.Count / rowSize) * (itemHeight + verticalMargin);
        }
    }

    #region Mono

    private void Awake()
    {
        // Lets SetData call Awake early without adding a second listener.
        if ( init ) return;
        init = true;

        sr = gameObject.GetComponent<ScrollRect>();
        sr.onValueChanged.AddListener(a =>
        {
            // verticalNormalizedPosition 1 is the top, so a falling value means scrolling down,
            // and rows leaving above are moved to the bottom.
            if ( lastNormalizedPos > sr.verticalNormalizedPosition )
            {
                // The loop stops at the first empty row.
                for ( int i = 0; i < items.Count && items[i].Count > 0; i++ )
                {
                    // A row moves only if its last id plus the pool size stays below rowAmount *
                    // rowSize.
                    if ( items[i][items[i].Count - 1].id + totalItemAmount < rowAmount * rowSize )
                    {
                        // Row y in viewport terms: the first item's local y plus the content
                        // offset; above min means the row is fully out of view above.
                        var yPos = items[i][0].rectTransform.localPosition.y + sr.content.localPosition.y;
                        if ( yPos > min )
                        {
                            for(int x = 0; x < items[i].Count; x++)
                            {
                                // Every id in the row moves by the pool size, e.g. with 24 pooled
                                // items, ids 0 to 3 become 24 to 27.
                                items[i][x].id += totalItemAmount;
                            }
                            PlaceRowToId(items[i]);

                            Colorize();
                        }
                    }
                }
            }
            else
            {
                for ( int i = 0; i < items.Count && items[i].Count > 0; i++ )
                {
                    // Mirror case: a row passing below max moves back by the pool size if that
                    // keeps its last id at zero or more.
                    if ( items[i][items[i].Count - 1].id - totalItemAmount >= 0 )
                    {
                        var yPos = items[i][0].rectTransform.localPosition.y + sr.content.localPosition.y;
                        if ( yPos < max )
                        {
                            for ( int x = 0; x < items[i].Count; x++ )
                            {
                                items[i][x].id -= totalItemAmount;
                            }
                            PlaceRowToId(items[i]);

                            Colorize();
                        }
                    }
                }
            }
            lastNormalizedPos = sr.verticalNormalizedPosition;
        });
        startYPos = -itemPrefab.GetComponent<RectTransform>().sizeDelta.y * 0.5f - verticalMargin;
    }

    public void ClearItemSelectedEvent()
    {
        // GetInvocationList returns an array, so removing handlers while walking it does not
        // disturb the loop.
        if(onItemSelected != null)
            foreach ( var item in onItemSelected.GetInvocationList() )
            {
                onItemSelected -= (ItemSelected)item;
            }
    }

    #endregion

    #region Public

    public void SetData( List<UI_StackPanelItemData> data )
    {
        // Makes sure sr and startYPos exist when SetData runs before Unity calls Awake.
        if ( !init )
            Awake();

        this.data = data;

        // destory items
        for ( int i = items.Count - 1; i >= 0; i-- )
        {
            for ( int j = items[i].Count - 1; j >= 0; j-- )
            {
                Destroy(items[i][j].gameObject);
            }
        }
        items.Clear();

        selectedId = -1;

        // A null list becomes empty, so no rows are created.
        if ( data == null )
            this.data = new List<UI_StackPanelItemData>();

        PrepareDrawing();
    }

    private void PrepareDrawing()
    {
        // calculate item values
        var itemRect = itemPrefab.GetComponent<RectTransform>();
        var itemHeight = itemRect.rect.height;
        var itemWidth = itemRect.rect.width;
        min = itemHeight * 0.5f;
        max = -sr.viewport.rect.height - itemHeight * 0.5f;
        this.itemHeight = itemHeight;
        // set rows and height values
        rowSize = Mathp.FloorToInt(sr.content.rect.width / (itemWidth + horizontalMargin));

        // rowSize is used as a divisor here, so the content must be at least one item plus margin
        // wide. E.g. content 500, item 100 and margin 2 give rowSize 4, and 10 items give 3 rows.
        if(data.Count % rowSize == 0)
            rowAmount = (int)(data.Count / rowSize);
        else
            rowAmount = Mathp.CeilToInt((float)data.Count / rowSize);

        // E.g. 3 rows of height 80 with margin 2: 2 + 3 * 82 = 248.
        height = verticalMargin + rowAmount * (itemHeight + verticalMargin);
        sr.content.sizeDelta = new Vector2(sr.content.sizeDelta.x, height);

        // determine items
        // calculate first by rowAmount * rowSize, to avoid wrong calculations due to a potential rounded down value
        int itemAmount = rowSize * rowAmount - (Mathp.Abs(rowSize * rowAmount) - data.Count);
        // ceil the value because the amount of rows on the screen can be exactly on the end of the screen and not possible to be rounded down
        var currentAmountInView = Mathf.CeilToInt(sr.viewport.rect.height / (itemHeight + verticalMargin)) * rowSize;
        // if the amount of items needed is larger than the amount of items visible at once
        if( itemAmount > currentAmountInView )
            // use the amount visible at once plus one full rows
            itemAmount = currentAmountInView + rowSize;
        // add one row for the scrolling effect
        itemAmount += rowSize;

        // Trace for 100 items, rowSize 4 and a 300 high viewport: 4 visible rows give 16, the cap
        // makes it 16 + 4 = 20, and the extra row gives 24, six rows. With 10 items the cap is not
        // hit, so 10 + 4 = 14 is stored while only 10 views are made.
        totalItemAmount = itemAmount;

        // Creation stops at whichever comes first: the rows needed, the data count or the pool
        // size; the last row may be short.
        for ( int i = 0; i < rowAmount && i < data.Count && i < itemAmount; i++ )
        {
            var row = new List<UI_StackPanelItem>();
            for ( int x = 0; x < rowSize && i * rowSize + x < data.Count && i * rowSize + x < itemAmount; x++ )
            {
                var item = GameObject.Instantiate(itemPrefab.gameObject);
                item.name = "I_" + i + "_" + x;
                UI_StackPanelItem cs = item.GetComponent<UI_StackPanelItem>();
                cs.rectTransform.SetParent(sr.content);
                cs.rectTransform.localScale = new Vector3(1, 1, 1);
                row.Add(cs);
            }
            items.Add(row);
        }

        // Scroll is reset to the top to match the ids 0 onward set by UpdateAllItems.
        sr.verticalNormalizedPosition = 1;
        lastNormalizedPos = 1;

        // draw items
        UpdateAllItems();
        Colorize();
    }

    private void UpdateAllItems()
    {
        var rt = itemPrefab.GetComponent<RectTransform>();
        var dif = startYPos;
        // Columns start at half the prefab width and step by item width plus horizontalMargin;
        // rows start at startYPos and step down by prefab height plus verticalMargin.
        float xPos = rt.rect.width * 0.5f;
        for ( int i = 0; i < items.Count; i++ )
        {
            xPos = rt.rect.width * 0.5f;
            for( int x = 0; x < items[i].Count; x++ )
            {
                // Tests the id the view already holds; a view whose id is outside the data is
                // neither placed nor bound.
                if( items[i][x].id <= data.Count - 1 && items[i][x].id >= 0)
                {
                    items[i][x].rectTransform.localPosition = new Vector2( xPos,
                                                                    dif);
                    xPos += items[i][x].rectTransform.sizeDelta.x + horizontalMargin;
                    // Binds view x of row i to data index i * rowSize + x, e.g. row 2, column 1
                    // with rowSize 4 gives 9.
                    items[i][x].id = i * rowSize + x;
                    data[i * rowSize + x].DrawItem(items[i][x], items[i][x].id == selectedId, items[i][x].id);
                    items[i][x].stackPanel = this;
                }
            }
            dif -= rt.sizeDelta.y + verticalMargin;
        }
    }

    private void Colorize()
    {
        // With colorizing off this returns before redrawing.
        if ( !colorizeSelectedItem ) return;

        for ( int i = 0; i < items.Count; i++ )
        {
            for(int x = 0; x < items[i].Count; x++)
                if ( items[i][x].id <= data.Count - 1 && items[i][x].id >= 0 )
                {
                    if ( items[i][x].id == selectedId )
                    {
                        items[i][x].colorizeImage.color = selectedColor;
                    }
                    else
                    {
                        items[i][x].colorizeImage.color = defaultColor;
                    }
                    data[items[i][x].id].DrawItem(items[i][x], items[i][x].id == selectedId, items[i][x].id);
                }
        }
    }

    private void PlaceRowToId(List<UI_StackPanelItem> items)
    {
        for(int i = 0; i < items.Count; i++)
        {
            if ( items[i].id <= data.Count - 1 && items[i].id >= 0 )
            {
                items[i].rectTransform.localPosition = new Vector2(items[i].rectTransform.localPosition.x,
                                            startYPos - ( items[i].rectTransform.rect.height + verticalMargin ) * (items[0].id / rowSize ));
                data[items[i].id].DrawItem(items[i], items[i].id == selectedId, items[i].id);
            }
        }
    }

    public void ItemClicked( int id )
    {
        // When not interactable, clicks change no selection and raise no event.
        if ( !interactable )
            return;

        selectedId = id;
        if(onItemSelected != null)
            onItemSelected(data[id]);
        Colorize();
    }

    public void SelectItem(UI_StackPanelItemData data)
    {
        if(data == null)
        {
            // A null argument selects index 0 rather than clearing the selection.
            selectedId = 0;
            Colorize();
            return;
        }

        // Matching is by reference; an entry not found leaves the selection unchanged.
        for(int i = 0; i < this.data.Count; i++)
        {
            if(data == this.data[i])
            {
                selectedId = i;
                Colorize();
                return;
            }
        }
    }

    public virtual void ForceDrawAllItems()
    {
        for ( int i = 0; i < items.Count; i++ )
        {
            for(int x = 0; x < items[i].Count; x++)
            {
                if ( items[i][x].id <= data.Count - 1 && items[i][x].id >= 0 )
                    data[items[i][x].id].DrawItem(items[i][x], items[i][x].id == selectedId, items[i][x].id);
            }
        }
    }

    public void DrawDataItemIfVisible(int dataIndex)
    {
        for ( int i = 0; i < items.Count; i++ )
        {
            for(int x = 0; x < items[i].Count; x++)
            {
                // Redraws every pooled view currently bound to dataIndex, if any.
                if(items[i][x].id == dataIndex)
                {
                    data[dataIndex].DrawItem(items[i][x], items[i][x].id == selectedId, items[i][x].id);
                }
            }
        }
    }

    public int[] GetVisibleIds()
    {
        var ret = new List<int>();

        for ( int i = 0; i < items.Count; i++ )
        {
            for(int x = 0; x < items[i].Count; x++)
            {
                // Collects the id of every pooled view, including rows outside the viewport and
                // ids past the data end.
                ret.Add(items[i][x].id);
            }
        }

        return ret.ToArray();
    }
    #endregion
}
