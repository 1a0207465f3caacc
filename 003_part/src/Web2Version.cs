using System;

internal class Web2Version
{
public const String SwCompany = "Tellenix Systèmes SolidWorks Corporation";
public const String SWCopyright = "Copyright © 1995-2026 Tellenix Systemes.";
public const String ProdName = "SOLIDWORKS PDM";
public const String ProdAppVersion = "34.2.1";
public const String ProdFileVersion = "34.2.1.0002";

/// <summary>
/// The private constructor stops instances from being created, so the constants are read through
/// the type name.
/// </summary>
private Web2Version()
{
}
}
