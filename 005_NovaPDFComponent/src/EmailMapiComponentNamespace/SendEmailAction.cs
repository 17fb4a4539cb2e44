using System;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
	/// <summary>
	/// Email send actions
	/// </summary>
	[Serializable]
	public enum SendEmailAction
	{
		/// <summary>
		/// OpenDefaultClient is value 0, the value of an unset field.
		/// </summary>
		OpenDefaultClient,
		SendDefaultClient
	}
} // namespace NovaPDFComponent.EmailMapiComponentNamespace
