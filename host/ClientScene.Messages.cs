using UnityEngine;
using Wellatec.Core.Notifications;
using Wellatec.Core.UI.ViewModels.Tools;

namespace Host
{
    public partial class ClientScene
    {
        public DatabaseChangerViewModel databaseChanger;

        /// <summary>Notifications and session data (boot scene): the relay's address and the debug database switch.</summary>
        private void BuildMessages(Transform _root)
        {
            DesktopNotifier.serverAddress = settings.notificationServer;
            databaseChanger = Child(_root, "DatabaseChanger", true).AddComponent<DatabaseChangerViewModel>();
        }

        /// <summary>
        /// The dice panel of a play session, a scene the host does not build: the result texts, and under them one die
        /// per size whose button is wired to its roll.
        /// </summary>
        public DiceRollerHandler BuildDiceRoller(Transform _parent, params int[] _sizes)
        {
            DiceRollerHandler handler = Child(_parent, "DiceRoller", true).AddComponent<DiceRollerHandler>();
            Fill(handler);
            foreach (int size in _sizes)
            {
                DiceRoll die = Child(handler.transform, "D" + size, true).AddComponent<DiceRoll>();
                die.dX = size;
                die.diceHandler = handler;
                Fill(die);
                die.diceButton.onClick.AddListener(die.SendRollToHandler);
            }
            return handler;
        }
    }
}
