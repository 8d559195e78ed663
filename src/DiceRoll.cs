/*
 * Holds the inputs for one die size, the number of dice and a modifier, which reset to 1 and 0,
 * and sends a roll of dX-sided dice to the shared handler.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DiceRoll : MonoBehaviour
{
    public InputField diceNumber;
    public InputField rollmodifier;
    public Button diceButton;
    public DiceRollerHandler diceHandler;
    
    public int dX = 6;

    #region Local Call

    public void ClearData()
    {
        diceNumber.text = "1";
        rollmodifier.text = "0";
    }

    // Start is called before the first frame update
    void Start()
    {
        // The label follows dX, e.g. D20 when dX is 20.
        diceButton.GetComponentInChildren<Text>().text = $"D{dX}";
        diceNumber.text = "1";
        rollmodifier.text = "0";

        // Blank entries go back to their defaults when editing ends, so a cleared field does not
        // reach int.Parse as an empty string.
        diceNumber.onEndEdit.AddListener((text) =>
        {
            if (string.IsNullOrEmpty(text))
            {
                diceNumber.text = "1";
            }
        });
        
        rollmodifier.onEndEdit.AddListener((text) =>
        {
            if (string.IsNullOrEmpty(text))
            {
                rollmodifier.text = "0";
            }
        });
    }

    public void SendRollToHandler()
    {
        diceHandler.RollDice(dX, int.Parse(diceNumber.text), int.Parse(rollmodifier.text));
    }

    #endregion
}
