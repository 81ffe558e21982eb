namespace MetaFOAM;

/// <summary>Where the external tools are installed.</summary>
public static class ToolPaths
{
    /// <summary>The EnergyPlus version this build runs, dashed as in its install folder.</summary>
    public const string EnergyPlusVersionDashed = "26-1-0";

    /// <summary>The EnergyPlus executable; set it where EnergyPlus is installed elsewhere.</summary>
    public static string EnergyPlusExe { get; set; } = OperatingSystem.IsWindows()
        ? $@"C:\EnergyPlusV{EnergyPlusVersionDashed}\energyplus.exe"
        : $"/usr/local/EnergyPlus-{EnergyPlusVersionDashed}/energyplus";

    /// <summary>Throws when the EnergyPlus executable is not there.</summary>
    public static void CheckEnergyPlus()
    {
        if (!File.Exists(EnergyPlusExe))
            throw new FileNotFoundException($"EnergyPlus not found at {EnergyPlusExe}.", EnergyPlusExe);
    }
}
