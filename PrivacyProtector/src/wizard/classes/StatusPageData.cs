/*
 * Holds the destination folder and the texts a status page shows. The folder is loaded and stored
 * under the given prefix plus REG_DECRYPT_DESTURI, with the user's desktop folder as the default
 * when loading. It can be set either as a Uri or as a native path string.
 */
using System.Linq;
using Peru;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard.classes
{
	[System.ComponentModel.DesignerCategory("Code")]
	public class StatusPageData : WizardBaseData
	{
		protected Uri m_DestinationFolderUri;
		public string FinishedSuccessMessage { get; set; }
        public string FinishedSuccessCaption { get; set; }
		
		public string CryptStatusPageDescription { get; set; }
		public int CryptStatusPageNumber { get; set; }

		protected string m_sRegistryPrefix;

		public StatusPageData(string sRegistryPrefix)
		{
			m_sRegistryPrefix = sRegistryPrefix;
		}

		/// <summary>
		/// Only this method and the two setters below assign m_DestinationFolderUri.
		/// </summary>
		public virtual void InitDefaultValues()
		{
			// load settings from registry on startup
            m_DestinationFolderUri = PPApp.Instance.LoadUri(m_sRegistryPrefix + Globals.REG_DECRYPT_DESTURI, Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.UserFilesFolderType_Desktop));
		}

		public virtual void StoreDefaultValues()
		{
			// save values to registry on closing
			PPApp.Instance.StoreUri(m_sRegistryPrefix + Globals.REG_DECRYPT_DESTURI, m_DestinationFolderUri);
		}

		/// <summary>
		/// Both setters raise notifications for both properties, so bindings to either form update
		/// when one of them changes.
		/// </summary>
		public string DestinationFolderString
		{
			get { return Pathes.UriToNativePath(m_DestinationFolderUri); }
			set
			{
				m_DestinationFolderUri = Pathes.NativePathToUri(value);
				notifyPropertyChanged("DestinationFolderUri");
				notifyPropertyChanged("DestinationFolderString");
			}
		}

		public Uri DestinationFolderUri
		{
			get { return m_DestinationFolderUri; }
			set
			{
				m_DestinationFolderUri = value;
				notifyPropertyChanged("DestinationFolderUri");
				notifyPropertyChanged("DestinationFolderString");
			}
		}

	}
}
