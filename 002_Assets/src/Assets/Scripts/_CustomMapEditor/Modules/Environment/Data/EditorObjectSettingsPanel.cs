/*
 * Base class for editor settings panels that copy one selection's settings and paste them onto
 * another through a single toggling button. Subclasses supply the data in GetCurrentData, apply it
 * in Paste and may refuse it in AllowPaste. The base class deep-copies the data and holds it in
 * copiedSettings until it is pasted or discarded. It also swaps the button's icon, tooltip and
 * interactable state to match. An optional error panel and merge button let a subclass report a
 * conflict and resolve it through Merge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class EditorObjectSettingsPanel : MonoBehaviour
{
    [Header("Base Settings")]
    [SerializeField] private Button copySettingsButton;
    [SerializeField] private Button deleteCopySettingsButton;
    [SerializeField] private GameObject errorPanel;
    [SerializeField] private Button mergeButton;
    [SerializeField] private bool requiresPreActivation;
    /// <summary>
    /// Holds the copied data between the copy click and the paste click; null means nothing is
    /// copied and the button is in copy mode.
    /// </summary>
    protected object copiedSettings;

    /// <summary>
    /// Uses activeInHierarchy, so this is also false while any parent of the error panel is
    /// inactive.
    /// </summary>
    protected bool ErrorPanelActive => errorPanel != null && errorPanel.activeInHierarchy;

    void Awake()
    {
        copySettingsButton.onClick.AddListener(() =>
        {
            // The first click copies and the second click pastes. If AllowPaste refuses the data,
            // nothing changes and only the button is refreshed.
            if (copiedSettings == null) // Copy
            {
                Copy(GetCurrentData());
                
                if(MessageSystem.Instance != null)
                {
                    MessageSystem.Instance.ShowMessage("Copied settings");
                }
            }
            else if (AllowPaste(copiedSettings)) // Paste
            {
                Paste(copiedSettings);

                if (MessageSystem.Instance != null)
                {
                    MessageSystem.Instance.ShowMessage("Pasted settings");
                }
                // Clearing after a paste puts the button back into copy mode, so each copy is
                // pasted once.
                copiedSettings = null;
            }
            UpdateCopyButton();
        });

        deleteCopySettingsButton.onClick.AddListener(() =>
        {
            copiedSettings = null;
            UpdateCopyButton();
        });
        if (errorPanel != null)
        {
            HideErrorPanel();
        }
        if (mergeButton != null)
        {
            mergeButton.onClick.AddListener(() =>
            {
                Merge();
                HideErrorPanel();
            });
        }

        // Init runs last, after all listeners are wired and the error panel has been hidden.
        Init();
    }

    private void UpdateCopyButton()
    {
        bool isSet = copiedSettings != null;
        deleteCopySettingsButton.gameObject.SetActive(isSet);
        copySettingsButton.GetComponentInFirstChildRow<Image>().sprite = null;
        copySettingsButton.GetComponentInFirstChildRow<Image>().sprite = isSet ? GameManager.ResourceReferences.pasteSprite_x64 : GameManager.ResourceReferences.copySprite_x64;

        // Set tooltip text
        copySettingsButton.GetComponent<TextTooltip>().text = isSet ? "Paste" : "Copy";
        // In paste mode the button is disabled while the subclass rejects the copied data.
        copySettingsButton.interactable = copiedSettings == null || AllowPaste(copiedSettings);
    }

    private void Copy(object settings)
    {
        if (settings == null)
        {
            copiedSettings = null;
            return;
        }

        // The data is cloned by a BinaryFormatter round trip, so later edits to the live object
        // don't change the copy. A type not marked serializable throws here instead.
        if (!settings.GetType().IsSerializable)
        {
            throw new Exception("Can only copy serializable types!");
        }
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(stream, settings);
            stream.Position = 0;
            copiedSettings = formatter.Deserialize(stream);
        }
    }

    protected void ShowErrorPanel()
    {
        if (errorPanel != null)
        {
            errorPanel.SetActive(true);
        }
    }

    protected void HideErrorPanel()
    {
        if (errorPanel != null)
        {
            errorPanel.SetActive(false);
        }
    }

    protected virtual void Init()
    {
        
    }

    protected virtual void Merge()
    {

    }
    protected virtual bool AllowPaste(object settings)
    {
        return true;
    }

    public void InternalActivate(List<GameObject> selectedUnits)
    {
        // With requiresPreActivation, Activate runs before the button is refreshed, so the
        // button's state, including the AllowPaste check, is worked out after Activate has run.
        if (requiresPreActivation)
        {
            Activate(selectedUnits);
            UpdateCopyButton();
        }
        else
        {
            UpdateCopyButton();
            Activate(selectedUnits);
        }
    }

    protected abstract void Activate(List<GameObject> selectedUnits);
    protected abstract object GetCurrentData();
    protected abstract void Paste(object settings);
}
