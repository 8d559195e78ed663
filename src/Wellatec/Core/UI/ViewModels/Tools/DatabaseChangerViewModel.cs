/*
 * Backs a UI panel, visible in development builds and the editor, that shows which database target
 * (development, staging or production) PostgreSQLAccessor is using and lets the user switch it.
 * Start reads the accessor's current target and maps it onto this class's own enum. Assigning
 * targetDatabase sets the three bound label strings and the three bound flags together, and each
 * of them raises a change notification for the view. The Switch methods ask the accessor to change
 * target and update the view only if the accessor reports the new target afterwards.
 */
using UnityEngine;
using UnityWeld.Binding;
using Evleren.Core.Postgres;

namespace Wellatec.Core.UI.ViewModels.Tools
{
    [Binding]
    public class DatabaseChangerViewModel : MonoBehaviourViewModel
	{
        #region Enums
        /// <summary>
        /// Mirrors PostgreSQLAccessor.TargetDatabase, and Start and the Switch methods translate
        /// between the two explicitly.
        /// </summary>
        public enum TargetDatabase
        {
            e_development,
            e_staging,
            e_production
        }
        #endregion

        #region Constant Fields
        /// <summary>
        /// Each target has an active label, shown for the current target, and an inactive one
        /// offering a switch to it.
        /// </summary>
        private const string activeDevelopment = "Currently on: Development";
        private const string inactiveDevelpment = "Switch to: Development";
        private const string activeProduction = "Currently on: Production";
        private const string inactiveProduction = "Switch to: Production";
        private const string activeStaging = "Currently on: Staging";
        private const string inactiveStaging = "Switch to: Staging";
        #endregion

        #region Fields
        private TargetDatabase m_targetDatabase;
        private bool m_isVisible;
        private bool m_isTargetingProduction;
        private bool m_isTargetingDevelopment;
        private bool m_isTargetingStaging;
        private string m_productionText;
        private string m_developmentText;
        private string m_stagingText;
        #endregion

        #region Properties
        /// <summary>
        /// The setter keeps all six bound properties consistent, so exactly one flag is true and
        /// only its label uses the active text. For example, e_staging sets stagingText to the
        /// staging active label, sets the other two labels to their switch labels, and leaves only
        /// isTargetingStaging true. The property itself raises no change notification and carries
        /// no Binding attribute.
        /// </summary>
        public TargetDatabase targetDatabase {
            get { return m_targetDatabase; }
            private set {
                switch (value)
                {
                    case TargetDatabase.e_development:
                        {
                            developmentText = activeDevelopment;
                            productionText = inactiveProduction;
                            stagingText = inactiveStaging;
                            isTargetingProduction = false;
                            isTargetingDevelopment = true;
                            isTargetingStaging = false;
                            break;
                        }
                    case TargetDatabase.e_production:
                        {
                            developmentText = inactiveDevelpment;
                            productionText = activeProduction;
                            stagingText = inactiveStaging;
                            isTargetingProduction = true;
                            isTargetingDevelopment = false;
                            isTargetingStaging = false;
                            break;
                        }
                    case TargetDatabase.e_staging:
                        {
                            developmentText = inactiveDevelpment;
                            productionText = inactiveProduction;
                            stagingText = activeStaging;
                            isTargetingProduction = false;
                            isTargetingDevelopment = false;
                            isTargetingStaging = true;
                            break;
                        }
                }

                // The backing field is stored after the bound properties, so it changes even for a
                // value outside the three cases, where no bound property is touched.
                m_targetDatabase = value;
            }
        }
        [Binding]
        public bool isVisible {
            get { return m_isVisible; }
            private set {
                m_isVisible = value;
                OnPropertyChanged("isVisible");
            }
        }
        [Binding]
        public bool isTargetingProduction {
            get { return m_isTargetingProduction; }
            private set {
                m_isTargetingProduction = value;
                OnPropertyChanged("isTargetingProduction");
            }
        }
        [Binding]
        public bool isTargetingDevelopment {
            get { return m_isTargetingDevelopment; }
            private set {
                m_isTargetingDevelopment = value;
                OnPropertyChanged("isTargetingDevelopment");
            }
        }
        [Binding]
        public bool isTargetingStaging {
            get { return m_isTargetingStaging; }
            private set {
                m_isTargetingStaging = value;
                OnPropertyChanged("isTargetingStaging");
            }
        }
        [Binding]
        public string productionText {
            get { return m_productionText; }
            private set {
                m_productionText = value;
                OnPropertyChanged("productionText");
            }
        }
        [Binding]
        public string developmentText {
            get { return m_developmentText; }
            private set {
                m_developmentText = value;
                OnPropertyChanged("developmentText");
            }
        }
        [Binding]
        public string stagingText {
            get { return m_stagingText; }
            private set { m_stagingText = value; OnPropertyChanged("stagingText"); }
        }
        #endregion

        #region Methods
        private void Start()
		{
			// The panel is shown only in development builds or in the editor. Hide can turn it
			// off, but nothing in this class turns it back on.
			isVisible = Debug.isDebugBuild || Application.isEditor;

            // PostgreSQLAccessor.Instance must exist by Start. If its target matches none of the
            // three branches, targetDatabase is never assigned, which leaves the labels null and
            // all flags false.
            if(PostgreSQLAccessor.Instance.databaseTarget == PostgreSQLAccessor.TargetDatabase.e_staging)
            {
                targetDatabase = TargetDatabase.e_staging;
            }
            else if(PostgreSQLAccessor.Instance.databaseTarget == PostgreSQLAccessor.TargetDatabase.e_development)
            {
                targetDatabase = TargetDatabase.e_development;
            }
            else if(PostgreSQLAccessor.Instance.databaseTarget == PostgreSQLAccessor.TargetDatabase.e_production)
            {
                targetDatabase = TargetDatabase.e_production;
            }
        }

        [Binding]
        public void SwitchToProduction()
        {
            // The target is read back after the request, and the view changes only if the accessor
            // now reports production; otherwise the panel keeps showing the previous target.
            PostgreSQLAccessor.Instance.SetDatabaseTarget(PostgreSQLAccessor.TargetDatabase.e_production);
            if (PostgreSQLAccessor.Instance.databaseTarget == PostgreSQLAccessor.TargetDatabase.e_production)
            {
                Debug.Log("DatabaseChangerVM: Switched to Production");
                targetDatabase = TargetDatabase.e_production;
                isTargetingProduction = true;
                isTargetingDevelopment = false;
                isTargetingStaging = false;
            }
        }

        [Binding]
        public void SwitchToDevelopment()
        {
            // Uses the same read-back check as SwitchToProduction, here for development.
            PostgreSQLAccessor.Instance.SetDatabaseTarget(PostgreSQLAccessor.TargetDatabase.e_development);
            if (PostgreSQLAccessor.Instance.databaseTarget == PostgreSQLAccessor.TargetDatabase.e_development)
            {
                Debug.Log("DatabaseChangerVM: Switched to Development");
                targetDatabase = TargetDatabase.e_development;
                isTargetingProduction = false;
                isTargetingDevelopment = true;
                isTargetingStaging = false;
            }
        }

        [Binding]
        public void SwitchToStaging()
        {
            PostgreSQLAccessor.Instance.SetDatabaseTarget(PostgreSQLAccessor.TargetDatabase.e_staging);
            if (PostgreSQLAccessor.Instance.databaseTarget == PostgreSQLAccessor.TargetDatabase.e_staging)
            {
                Debug.Log("DatabaseChangerVM: Switched to Staging");
                targetDatabase = TargetDatabase.e_staging;
                isTargetingProduction = false;
                isTargetingDevelopment = false;
                isTargetingStaging = true;
            }
        }

		[Binding]
		public void Hide()
		{
			// Only hides the panel and leaves the database target unchanged.
			isVisible = false;
		}
		#endregion
	}
}
