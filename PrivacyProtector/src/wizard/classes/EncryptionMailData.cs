namespace PrivacyProtector.wizard.classes
{
	/// <summary>
	/// Data of the encrypt-and-mail wizard: the container goes to the user's mail program as an
	/// attachment, so it is never self-extracting.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Code")]
	public class EncryptionMailData : EncryptionData
	{
		public EncryptionMailData(string sRegistryPrefix) : base(sRegistryPrefix)
		{
			AllowSelfExtract = false;
			RecipientString = "";
			SubjectString = "";
		}

		public string MailSettingsPageDescription { get; set; }
		public int MailSettingsPageNumber { get; set; }

		/// <summary>
		/// Address of the recipient; may be left empty and filled in the mail program.
		/// </summary>
		public string RecipientString { get; set; }
		public string SubjectString { get; set; }
	}
}
