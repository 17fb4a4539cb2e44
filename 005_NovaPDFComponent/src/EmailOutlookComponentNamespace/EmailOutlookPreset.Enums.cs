using System;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
	/// <summary>
	/// email sensitivity levels
	/// </summary>
	[Serializable]
	public enum SensitivityLevel
	{
		/// <summary>
		/// Normal is value 0 here, but value 1 in ImportanceLevel.
		/// </summary>
		Normal,
		Personal,
		Private,
		Confidential
	}

	/// <summary>
	/// email importance level
	/// </summary>
	[Serializable]
	public enum ImportanceLevel
	{
		Low,
		Normal,
		High
	}
}
