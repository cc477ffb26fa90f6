/*
 * Edits the display text of one selected sign in the battle editor. Activate binds the panel only
 * when exactly one selected object has both a TextSign and a CustomBattleEditorUnit, creates empty
 * sign settings if there are none, and loads their text into the input field. After that, every
 * edit goes to both the live sign and the stored settings. GetCurrentData and Paste hand that
 * settings object out and back in so it can be copied between signs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SignSettingsPanel : EditorObjectSettingsPanel
{
    public InputField textInputField;

    CustomBattleEditorUnit currentCustomBattleEditorUnit;
    TextSign currentSign;

    protected override void Init()
    {
        // The two targets are checked separately because Activate clears both and may leave either
        // one unset.
        textInputField.onValueChanged.AddListener(delegate (string a)
        {
            if (currentSign != null)
            {
                currentSign.SetDisplayText(textInputField.text);
            }
            if (currentCustomBattleEditorUnit != null)
            {
                currentCustomBattleEditorUnit.signSettings.textData = textInputField.text;
            }
        });
    }

    protected override void Activate(List<GameObject> selectedUnits)
    {
        // Clearing both references first means a failed selection keeps nothing bound from the
        // previous one.
        currentSign = null;
        currentCustomBattleEditorUnit = null;
        if (selectedUnits != null && selectedUnits.Count == 1 && selectedUnits[0] != null)
        {
            if ((currentSign = selectedUnits[0].GetComponent<TextSign>()) != null)
            {
                currentCustomBattleEditorUnit = selectedUnits[0].GetComponent<CustomBattleEditorUnit>();
                if (currentCustomBattleEditorUnit != null)
                {
                    if (currentCustomBattleEditorUnit.signSettings == null)
                    {
                        currentCustomBattleEditorUnit.signSettings = new CustomBattleData.CustomBattleObject.SignSettings();
                    }
                    ShowData(currentCustomBattleEditorUnit);
                    return;
                }
            }
        }
        HideErrorPanel();
        // Reaching this line means no editor unit was bound, so the panel hides itself.
        if (currentCustomBattleEditorUnit == null) gameObject.SetActive(false);
    }

    void ShowData(CustomBattleEditorUnit currentSign)
    {
        // Setting the text fires the field's onValueChanged when the value differs, so the
        // listener also pushes pasted text to the sign.
        textInputField.text = currentSign.signSettings.textData;
    }

    protected override object GetCurrentData()
    {
        if (currentCustomBattleEditorUnit != null)
        {
            return currentCustomBattleEditorUnit.signSettings;
        }
        return null;
    }

    protected override void Paste(object settings)
    {
        if (currentCustomBattleEditorUnit != null)
        {
            currentCustomBattleEditorUnit.signSettings = (CustomBattleData.CustomBattleObject.SignSettings)settings;
            ShowData(currentCustomBattleEditorUnit);
        }
    }
}
