/*
 * Keeps one observable enabled flag per main command and hands out one-way bindings to those
 * flags. Init must run before the other methods, because it creates the state objects that
 * UpdateEnable and getBindingFromCommand look up. UpdateEnable copies the engine's feature flags
 * into the seven module commands, and the change reaches every bound menu item through
 * PropertyChanged. Commands that have no feature flag keep their initial value of true.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.classes
{
    /// <summary>
    /// Enabled state of each main command, bound to the IsEnabled of its menu item. A command is
    /// enabled when the engine's feature flags enable its module.
    /// </summary>
    public class MenuItemData
    {
        public class CommandState : INotifyPropertyChanged
        {
            /// <summary>
            /// Starts true, so commands that UpdateEnable never touches, such as menu_settings,
            /// stay enabled.
            /// </summary>
            private bool m_bIsEnabled = true;

            public event PropertyChangedEventHandler PropertyChanged;

            public bool IsEnabled
            {
                get { return m_bIsEnabled; }
                set
                {
                    // Setting the same value returns early, so bound items are not notified when
                    // nothing changed.
                    if (m_bIsEnabled == value)
                        return;
                    m_bIsEnabled = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsEnabled"));
                }
            }
        }

        private readonly Dictionary<MainCommands, CommandState> m_States = new Dictionary<MainCommands, CommandState>();

        public void Init()
        {
            // The three aliases of 0 appear as one key; the indexer overwrites it instead of
            // throwing as Add would. A second Init replaces every state object, and bindings made
            // before it keep pointing at the old ones.
            foreach (MainCommands command in System.Enum.GetValues(typeof(MainCommands)))
                m_States[command] = new CommandState();
            UpdateEnable();
        }

        public void UpdateEnable()
        {
            PPApp.FeaturesStruct features = PPApp.Instance.Features;
            // Each flag is an integer, and any nonzero value enables the command: bEnableEncrypt =
            // 0 greys out menu_encrypt.
            m_States[MainCommands.menu_encrypt].IsEnabled = features.bEnableEncrypt != 0;
            m_States[MainCommands.menu_encrypttodisc].IsEnabled = features.bEnableEncryptAndBurn != 0;
            m_States[MainCommands.menu_encryptmail].IsEnabled = features.bEnableEncryptAndMail != 0;
            m_States[MainCommands.menu_decrypt].IsEnabled = features.bEnableDecrypt != 0;
            m_States[MainCommands.menu_deletefile].IsEnabled = features.bEnableSecureDelete != 0;
            m_States[MainCommands.menu_createpwdisc].IsEnabled = features.bEnableSecurityKey != 0;
            m_States[MainCommands.menu_cleansystem].IsEnabled = features.bEnableCleanSystem != 0;
        }

        public Binding getBindingFromCommand(MainCommands command)
        {
            // Throws KeyNotFoundException if Init has not run yet.
            return new Binding("IsEnabled") { Source = m_States[command], Mode = BindingMode.OneWay };
        }
    }
}
