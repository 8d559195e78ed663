/*
 * Rolls dice for the DiceRoll inputs and writes the same result text to three Text displays: one
 * for portrait and one for each landscape side. ClearData empties all three displays and resets
 * every DiceRoll component on this object or its children.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class DiceRollerHandler : MonoBehaviour
{
    public Text rollDisplayPortrait;
    public Text rollDisplayLandscapeLeft;
    public Text rollDisplayLandscapeRight;
    private const string PlusString = " + ";
    private const string EqualsString = " = ";

    #region Local Call

    public void ClearData()
    {
        rollDisplayPortrait.text = string.Empty;
        rollDisplayLandscapeLeft.text = string.Empty;
        rollDisplayLandscapeRight.text = string.Empty;

        var diceRolls = GetComponentsInChildren<DiceRoll>();
        foreach (var diceRoll in diceRolls)
        {
            diceRoll.ClearData();
        }
    }
    
    /// <summary>
    /// A single die with no modifier shows just the number; otherwise each die is listed, e.g. two
    /// D6 rolling 3 and 5 with modifier 2 show "3 + 5 + 2 = 10".
    /// </summary>
    public void RollDice(int _dX, int _numberOfDice, int _modifier)
    {
        var rolltotal = 0;
        // A count of 0 is handled like 1 here, so it still rolls one die when the modifier is 0.
        if (_numberOfDice == 0 || _numberOfDice == 1)
        {
            if (_modifier == 0)
            {
                // Unity's integer Random.Range excludes its upper bound, so adding 1 gives results
                // from 1 to _dX inclusive.
                int rolled = Random.Range(1, _dX + 1);
                rollDisplayPortrait.text = rolled.ToString();
                rollDisplayLandscapeLeft.text = rolled.ToString();
                rollDisplayLandscapeRight.text = rolled.ToString();
                return;
            }
        }

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < _numberOfDice; i++)
        {
            int rolled = Random.Range(1, _dX + 1);
            rolltotal += rolled;
            sb.Append(rolled.ToString());
            if (i < _numberOfDice - 1)
            {
                sb.Append(PlusString);
            }
        }

        rolltotal += _modifier;

        // A negative modifier is printed with its sign, so 4 with -1 shows "4 + -1 = 3".
        string modifierString = (_modifier != 0) ? PlusString + _modifier.ToString() : string.Empty;
        
        sb.Append(modifierString + EqualsString + rolltotal.ToString());

        rollDisplayPortrait.text = sb.ToString();
        rollDisplayLandscapeLeft.text = sb.ToString();
        rollDisplayLandscapeRight.text = sb.ToString();
    }
    #endregion
}
