/*
 * Holds compile-time version strings, add-in identifiers and GUIDs for the host CAD release, plus
 * a static method that rebuilds a Document Manager license key from a byte table. The private
 * constructor stops instantiation, so every member is reached through the type name. Because these
 * are const fields, their values are copied into calling assemblies at compile time, so changing
 * one means rebuilding every caller that reads it.
 */
using System;

class SwVersion
{

	public const string SwCompany = "Dassault Systèmes SolidWorks Corporation";
	public const string SWCopyright = "© 2023 Dassault Systèmes SolidWorks Corporation";
	public const string SOLIDWORKS_VERSION_TITLE = "SOLIDWORKS 2024";
	public const string SWTrademark = "";
	public const string SWCulture = "";
	public const string SWAppVersion = "32.0.0.5001";
	public const string SWFileVersion = "32.0.0.5001";
	public const string SolidWorksMajorVersion = "32";
	public const string SolidWorksVersion = "2024";
	/// <summary>
	/// Numeric form of the string major version above; the two must be kept in step by hand.
	/// </summary>
	public const int    SolidWorksMajorVersionNumber = 32;

	/// <summary>
	/// The trailing ".32" in each add-in identifier matches the major version, so a version change
	/// must update these as well.
	/// </summary>
	public const string SwSocial_Addin = "SwSocial.SwAddin.32";
	public const string SwSocial_Description = "SOLIDWORKS Social 2024";
	public const string SwSocial_Title = "SOLIDWORKS Social 2024";

	public const string SwForum_Addin = "SldForum.SwAddin.32";
	public const string SwForum_Description = "SOLIDWORKS Forum 2024";
	public const string SwForum_Title = "SOLIDWORKS Forum 2024";

	public const string SwXps_Addin = "SwXPS.SwAddin.32";
	public const string SwXps_Title = "SOLIDWORKS XPS Driver 2024";

	public const string SLDXps_GUID = "97c76c1a-12fc-4cc4-a7b3-26ccbbb66c2b";
	public const string SLDSocial_GUID = "c4bc82c6-c0f3-41a1-9b5f-e548eba63e15";
	public const string SLDForum_GUID = "3a42f63a-c84a-40b6-9302-dfe834aa35c4";
	public const string PartReviewer_GUID = "aa41a2a3-e2d2-4278-b752-ffedf9000171";
	public const string OuterDispProxy_GUID = "286e2df7-f1b1-4019-9edf-05fb51ad25eb";
	public const string SwFeedback_SendFeedback_GUID = "66320090-fdae-45c5-b728-9f6902ef9446";
	public const string MacroBuilder_GUID = "58b494fd-ca0b-4971-afee-33f964764c69";
	public const string CWLite_GUID = "d9cfa102-12b9-4fd0-afff-503191de01a0";
	public const string SW3DSearch_GUID = "54371597-b9f9-4d15-b08c-4804e7a458d3";
	public const string SWEntitlementCLR_GUID = "E3C480AE-293E-4759-8D9D-799913A651D2";

	public const string CircuitWorks_Main_GUID = "3adef958-e860-4f33-b9ff-891266f5e893";
	public const string CircuitWorks_ICwSwAddin_GUID = "4f36cff6-309c-4196-9913-b2dc181af31e";
	public const string CircuitWorks_Tree_GUID = "156e9d98-182c-4902-8d32-23ff3316d28d";
	/// <summary>
	/// Holds the same GUID as CWLite_GUID, so the two must change together.
	/// </summary>
	public const string CircuitWorksLite_ClassId = "d9cfa102-12b9-4fd0-afff-503191de01a0";
	public const string CircuitWorksLite_InterfaceId = "d85bcd22-f0e8-4286-a312-55b93107664d";
	public const string CircuitWorksLite_EventsId = "4e1635dc-ba29-4848-9646-e46440a60dd3";

	public const string SWINS_FileVersion = "2024.0.0.5001";
	public const string SWINS_AppVersion = "2024.0.0.5001";

	public const string SWINS_Copyright = "© 1995-2023, InspectionXpert Corporation.  All rights reserved.";
	public const string SWINS_Trademark = "InspectionXpert is a trademark of InspectionXpert Corporation";

	public const string SWE_FileVersion = "2024.0.0.5001";
	public const string SWE_AppVersion = "2024.0.0.5001";
	public const string SWE_VersionTitle = "SOLIDWORKS Electrical 2024";

	public const string ESX_VersionTitle = "Electrical Schematic Design 2024";

	private SwVersion()
	{
	}

	/// <summary>
	/// Rebuilds the key on each call from a fresh local array, so repeated calls give the same
	/// string.
	/// </summary>
	public static string SwDocumentManagerLicenseKey()
	{
		// Encoded Document Manager license key (placeholder).
		byte[] data = new byte[] {
			0x00, 0x00 };
		long n = 2;
		long total = data.Length;
		long count = total / n;
		string licenseKey = string.Empty;

		for (int index = 0;
		     index < total;
		     index++) {
			// XORs each byte with its one-based position, so indexes 0 and 1 are XORed with 1 and
			// 2.
			data[index] = (Byte)(data[index] ^ (index + 1));
			// Only on the second byte of each pair is the first byte's char appended; the second
			// byte is changed but never used.
			if ((index & 1) == 1) {
				licenseKey += ((char)data[index - 1]).ToString();
			}
		}
		// The result has one char per full pair, so an odd trailing byte is dropped and an empty
		// array gives an empty string.
		return licenseKey;
	}



}
