/*
 * Forwards a UI toggle's change to MainCs, choosing the call by the type set in Init, which must
 * run before OnChange.
 */
using UnityEngine;

public class ToggleController : MonoBehaviour
{
    public enum TOGGLE_TYPE : int
    {
        RESIZE,
        DENT
    }

    TOGGLE_TYPE toggleType;

    MainCs mainCs;

    public void Init(MainCs mainCs, TOGGLE_TYPE toggleType)
    {
        this.mainCs = mainCs;
        this.toggleType = toggleType;
        GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener(isOn => OnChange());
    }

    public void OnChange()
    {
        // RESIZE calls EditResizeSizeInput and DENT calls DrawDent; any other value does nothing.
        switch (toggleType)
        {
            case TOGGLE_TYPE.RESIZE:

                mainCs.EditResizeSizeInput();

                break;
            case TOGGLE_TYPE.DENT:

                mainCs.DrawDent();

                break;
            default:
                break;

        }
    }
}
