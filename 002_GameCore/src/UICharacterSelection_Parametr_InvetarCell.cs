/*
 * Makes an attribute row clickable: a click shows that attribute's description in a speech bubble.
 * The description is found by matching the row's displayed name against the survivor or maniac
 * list, chosen by the role the parameters panel stored last.
 */
using GameCore.Data;
using GameCore.UI.CharacterSelection;
using ResourceCollection;
using Galvaro.Tools;
using UnityEngine;

public class UICharacterSelection_Parametr_InvetarCell : MonoBehaviour
{
    public UILabel labelParametrName;

    public UILabel labelCurrentValue;

    public UILabel labelNextValue;

    public UI2DSprite gradient;

    public string message;

    public GalvaroSimpleButton btn;

    private AttributionDescription descriptionAtt;

    private Role role;

    private void Awake()
    {
        descriptionAtt = AttributionDescription.Instace;
        btn = GetComponent<GalvaroSimpleButton>();
        EventDelegate.Add(btn.onClick, new EventDelegate.Callback(OnPress));
    }

    public string UpdateDescriptionSpeachText()
    {
        // This reads the static role that UICharacterSelection_Parametrs sets on every character
        // change. Any role other than Survivor or Maniac returns an empty string.
        Role role = UICharacterSelection_Parametrs.currentRole;
        string result = string.Empty;
        if (role == Role.Survivor)
        {
            // The match is on the label's text, so the row title must equal the description
            // entry's name exactly.
            result = descriptionAtt.survivorAttribution.Find((AttributionDescription.Description des) => des.name == labelParametrName.text).description;
        }
        else if (role == Role.Maniac)
        {
            result = descriptionAtt.maniacAttribution.Find((AttributionDescription.Description des) => des.name == labelParametrName.text).description;
        }

        return result;
    }

    private void OnPress()
    {
        TooltipManager.instance.SetSpeachText(base.gameObject, UpdateDescriptionSpeachText(), 2f, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 10f);
    }
}
