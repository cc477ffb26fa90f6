/*
 * Sits on each list entry view, caching its RectTransform and Image, passing clicks to its owning
 * list by id, and changing its height while reporting the difference to the list. The list sets
 * listView and id, which must happen before a click or a resize.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public abstract class UI_ListViewItem : MonoBehaviour, IPointerClickHandler
{
    #region Fields

    [HideInInspector]
    public UI_ListView listView; 

    [Readonly]
    public int id;

    [HideInInspector]
    public RectTransform rectTransform;

    [HideInInspector]
    public Image image;

    [HideInInspector]
    public bool deactivated;

    [HideInInspector]
    public float originalHeight = 0;

    #endregion
    #region Mono
    private void Awake()
    {
        rectTransform = gameObject.GetComponent<RectTransform>();
        image = gameObject.GetComponent<Image>();
       // Height at Awake, the baseline for ResetHeight and CurrentHeightDelta.
       originalHeight = this.rectTransform.sizeDelta.y; 
    }
    #endregion

    #region UnityCallbacks

    public void OnPointerClick(PointerEventData eventData) 	
	{ 
        if(!deactivated)
		    listView.ItemClicked( id ); 
	}

    #endregion

    #region Resizing

    public void SetHeight(float height)
    {
        if ( !listView.allowItemResize ) return;

        var heightDif = height - this.rectTransform.sizeDelta.y;
        this.rectTransform.sizeDelta = new Vector2(this.rectTransform.sizeDelta.x, height);
        // Moves the anchored position down by half the growth, e.g. growing by 20 shifts it down
        // by 10.
        this.rectTransform.anchoredPosition -= Vector2.up * heightDif * 0.5f;

        listView.UpdateItemSize(id, heightDif);
    }

    public void ResetHeight()
    {
        SetHeight(originalHeight);
    }

    public float CurrentHeightDelta { get { return rectTransform.sizeDelta.y - originalHeight; } }

    #endregion
}
