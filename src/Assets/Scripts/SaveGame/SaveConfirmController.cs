/*
 * Asks before a save slot is overwritten. The slot is remembered when the dialog opens, and
 * confirming calls Save on that slot with true as its second argument, then hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveConfirmController : MonoBehaviour
{
    public Text saveText;
    public int saveSlot;
    public SaveGameController saveGameController;

    public void ShowConfirmDialog(int slot) {
    	saveSlot = slot;
    	// Slot 0 reads as "Auto Save"; slot 3 reads as "Save 3".
    	saveText.text = "Are you sure you want to overwrite '" + (saveSlot == 0 ? "Auto Save" : "Save " + saveSlot) + "'";
    	gameObject.GetComponent<Visible>().SetVisible(true);
    }

    public void OnConfirmButton() {
    	saveGameController.Save(saveSlot, true);
    	gameObject.GetComponent<Visible>().SetVisible(false);
    }

    public void OnCancelButton() {
    	gameObject.GetComponent<Visible>().SetVisible(false);
    }
}
