/*
 * Writes both dropdowns' selected indices into a label when the button is pressed, or an error
 * message when the placeholder dropdown has nothing chosen.
 */
using TMPro;
using UnityEngine;

namespace TMPro.Examples
{
    public class DropdownSample : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder;
        [SerializeField] private TMP_Dropdown dropdownWithPlaceholder;

        public void OnButtonClick()
        {
            // Only the placeholder dropdown is tested, with -1 taken as no selection; choosing
            // indices 2 and 0 gives "Selected values:\n2 - 0".
            text.text = dropdownWithPlaceholder.value > -1
                ? "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value
                : "Error: Please make a selection";
        }
    }
}
