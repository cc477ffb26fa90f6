/*
 * Shows a long data list in a horizontal ScrollRect with only a few item views, moving each view
 * to a new data index as it scrolls out of sight. SetData destroys the old views and calls
 * PrepareDrawing, which sizes the content to the whole list, creates the pool and places the views
 * at indices 0 onward. After that, the scroll listener registered in Awake shifts any view that
 * has left the viewport by the pool size and redraws it through PlaceItemToId. Update does the
 * same each frame when updateInUpdate is set. An item view's id is the index into data it
 * currently shows, and ItemClicked and Colorize depend on that.
 */
using UnityEngine;
using UnityEngine.UI;
 
[RequireComponent(typeof(ScrollRect))]
public class UI_ListViewHorizontal : UI_ListView
{
    #region Fields

    /// <summary>
    /// X of the first item's position in content space: half the prefab width plus one margin, e.g.
    /// 100 and 10 give 60.
    /// </summary>
    private float startXPos = 0;

    /// <summary>
    /// Total content width, computed in PrepareDrawing.
    /// </summary>
    private float width = 0;


    #endregion

    #region Mono

    protected override void Awake ()
    {
        // Lets SetData call Awake early without adding a second scroll listener.
        if ( init ) return;
        init = true;

        sr = gameObject.GetComponent<ScrollRect>();
        sr.onValueChanged.AddListener(a =>
        {
            // A rising normalized position means the content moves left, so only views that left
            // on the left side are moved forward.
            if(lastNormalizedPos < sr.horizontalNormalizedPosition)
            {
                for ( int i = 0; i < items.Count; i++ )
                {
                    // A view moves only if the index one pool-length ahead exists; e.g. with 6
                    // views and 10 entries, id 3 can become 9 but id 4 stays.
                    if ( items[i].id + items.Count < data.Count )
                    {
                        // Item x in viewport terms: its local x plus the content's offset; below
                        // min means the whole item is left of the view.
                        var xPos = items[i].rectTransform.localPosition.x + sr.content.localPosition.x;
                        if ( xPos < min)
                        {
                            items[i].id += items.Count;
                            PlaceItemToId(items[i]);

                            Colorize();
                        }
                    }
                }
            }
            else
            {
                for ( int i = 0; i < items.Count; i++ )
                {
                    // Mirror case: a view right of max goes back one pool-length, e.g. id 8 with 6
                    // views becomes 2.
                    if ( items[i].id - items.Count >= 0 )
                    {
                        var xPos = items[i].rectTransform.localPosition.x + sr.content.localPosition.x;
                        if ( xPos > max )
                        {
                            items[i].id -= items.Count;
                            PlaceItemToId(items[i]);

                            Colorize();
                        }
                    }
                }
            }
            // Stored so the next callback can tell the scroll direction.
            lastNormalizedPos = sr.horizontalNormalizedPosition;
        });
        startXPos = itemPrefab.GetComponent<RectTransform>().sizeDelta.x * 0.5f + itemMargin;
    }

    protected override void Update ()
    {
        // Unlike the scroll listener, this checks both directions every frame without looking at
        // the scroll direction.
        if ( !updateInUpdate ) return;

        for( int i = 0; i < items.Count; i++ )
        {
            if( items[i].id + items.Count < data.Count )
            {
                var xPos = items[i].rectTransform.localPosition.x + sr.content.localPosition.x;
                if( xPos < min )
                {
                    items[i].id += items.Count;
                    PlaceItemToId(items[i]);

                    Colorize();
                }
            }

            if ( items[i].id - items.Count >= 0 ) 
            {
                var xPos = items[i].rectTransform.localPosition.x + sr.content.localPosition.x;
                if ( xPos > max )
                {
                    items[i].id -= items.Count;
                    PlaceItemToId(items[i]);

                    Colorize();
                }
            }
        }
    }

    #endregion
    #region Public
     
    public override void SetData ( System.Collections.Generic.List<UI_ListViewItemData> data )
    {
        // Makes sure sr and startXPos exist when SetData runs before Unity calls Awake.
        if ( !init )
            Awake();

        this.data = data;

        // destory items
        for ( int i = items.Count - 1; i >= 0; i-- )
        {
            Destroy(items[i].gameObject);
        }
        items.Clear();

        selectedId = -1;

        // A null list becomes an empty one, so later Count reads work and no views are created.
        if ( data == null )
            this.data = new System.Collections.Generic.List<UI_ListViewItemData>();

        PrepareDrawing();
    }

    // create and draw items based on data list
    protected override void PrepareDrawing ()
    {
        // calculate item values
        var itemWidth = itemPrefab.GetComponent<RectTransform>().rect.width;
        // both below don't use margin as the amount of items in the list depends on min and max, this assures they are far enough apart to still calculate properly
        // this is also why vertical aminations shouldn't use allowItemResize
        min = -itemWidth * 0.5f;
        // min and max sit half an item outside the viewport edges, so a view is moved only once it
        // is fully hidden.
        max = sr.viewport.rect.width + itemWidth * 0.5f;
        // E.g. 10 entries, width 100, margin 10: 10 + 10 * 110 = 1110.
        width = itemMargin + data.Count * (itemWidth + itemMargin);

        // set the content base size
        sr.content.sizeDelta = new Vector2( width, sr.content.sizeDelta.y );

        // determine items
        var itemAmount = Mathf.FloorToInt( sr.viewport.rect.width / (itemPrefab.GetComponent<RectTransform>().sizeDelta.x + itemMargin)) + 2;
        // Pool size is the number of views fitting the viewport plus two, capped by the data
        // count; a 500 wide viewport gives floor(500 / 110) + 2 = 6.
        for ( int i = 0; i < itemAmount && i < data.Count; i++ )
        {
            UI_ListViewItem item = GameObject.Instantiate(itemPrefab.gameObject).GetComponent<UI_ListViewItem>();
            item.rectTransform.SetParent(sr.content);
            item.rectTransform.localScale = new Vector3(1, 1, 1);
            items.Add(item);
        }
        
        // Scroll is reset to the left end to match the ids 0 onward set by UpdateAllItems.
        sr.horizontalNormalizedPosition = 0;
        lastNormalizedPos = 0;

        // draw items
        UpdateAllItems();
        Colorize();
    }
      
    #endregion
    #region Private

    protected override void UpdateAllItems ()
    {
        var dif = startXPos;
        // Places pool view i at the next slot after startXPos and binds it to data index i;
        // PrepareDrawing keeps the pool no larger than data, so data[i] exists.
        for ( int i = 0; i < items.Count; i++ )
        {
            items[i].rectTransform.localPosition = new Vector2(dif,
                items[i].rectTransform.sizeDelta.y * -0.5f);
            dif += items[i].rectTransform.sizeDelta.x + itemMargin;
            data[i].DrawItem(items[i], IsItemSelected(items[i]), items[i].id);
            items[i].id = i;
            items[i].listView = this;
        }
    }

    public override void ForceDrawAllItems ()
    {
        for ( int i = 0; i < items.Count; i++ )
        {
            // Redraws every view from its current id, e.g. after entries changed in place.
            data[items[i].id].DrawItem(items[i], IsItemSelected(items[i]), items[i].id);
        }
    }

    protected override void PlaceItemToId ( UI_ListViewItem item )
    {
        // Position follows from id alone: with startXPos 60, width 100 and margin 10, id 8 lands
        // at 60 + 110 * 8 = 940.
        item.rectTransform.localPosition = new Vector2(startXPos + (item.rectTransform.rect.width + itemMargin)
                                                                  * item.id,
            item.rectTransform.sizeDelta.y * -0.5f);
        data[item.id].DrawItem(item, IsItemSelected(item), item.id);
    }

    public override void ItemClicked ( int id )
    {
        // id is a data index, since item views report their own id.
        selectedId = id;
        InvokeOnItemSelected(data[id]);
        Colorize();
    }
    #endregion
    #region ColorLogic

    protected override void Colorize ()
    {
        // With colorizing off this returns before redrawing, so nothing changes on screen.
        if ( !colorizeSelectedItem ) return;

        for ( int i = 0; i < items.Count; i++ )
        {
            if( items[i].id == selectedId )
            {
                items[i].image.color = selectedColor;
            }
            else
            {
                items[i].image.color = defaultColor;
            }
            data[items[i].id].DrawItem(items[i], IsItemSelected(items[i]), items[i].id);
        }
    }

    public override void SelectItem ( UI_ListViewItemData data )
    {
        // A null argument selects index 0 rather than clearing the selection.
        if(data == null)
        {
            selectedId = 0;
            Colorize();
            return;
        }

        // Matching is by reference; an entry not in the list leaves the selection and colors
        // unchanged.
        for ( int i = 0; i < this.data.Count; i++ )
        {
            if(data == this.data[i])
            {
                selectedId = i;
                Colorize();
                return;
            }
        }
    }

    #endregion
}
