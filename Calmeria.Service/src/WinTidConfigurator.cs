/*
 * Exposes server settings to the web client. Each property reads the current
 * WebApplikasjonsInnstillinger instance on every access, the constructor loads customer
 * configuration, and a static property holds the server's version formatted as three numbers.
 */
using System;
using System.Reflection;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Configuration;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
  /// <summary>
  /// Klassen exponerer systemets environmentVariables
  /// mot webClienten.
  /// </summary>
  public class WinTidConfigurator : AbstractService
  {
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(WinTidConfigurator));

    private static string GetThreePointVersionNumber(Version version)
    {
      // This is the version as a string.
      string versionNumber = version.ToString();

      // Remove last number in version number.
      int lastDotIndexInVersionString = versionNumber.LastIndexOf('.');
      // Version.ToString always has at least major and minor, so a dot exists. A two-part version
      // such as 1.2 reduces to "1" and skips the padding, since only one part remains.
      string[] versionSplitByDots = versionNumber.Substring(0, lastDotIndexInVersionString).Split('.');

      int minorVersion;
      if (versionSplitByDots.Length > 1 && int.TryParse(versionSplitByDots[1], out minorVersion) && minorVersion < 10)
        versionSplitByDots[1] = "0" + minorVersion;
      return string.Join(".", versionSplitByDots);
    }

    /// <summary>
    /// Computed once, at type initialization, from the executing assembly's version, so it reflects
    /// the assembly containing this class.
    /// </summary>
    public static string ServerVersionProperty { get; } = GetThreePointVersionNumber(Assembly.GetExecutingAssembly().GetName().Version);

    // Constructor
    public WinTidConfigurator()
    {
      Log.TraceEntry();
      // Customer configuration is loaded each time an instance is constructed.
      MedinaConfigurator.LoadKundeConfig();
      Log.TraceExit();
    }

    public string Spraak
    {
      // Nothing is cached here; each getter fetches the settings instance again, so changes to it
      // are seen on the next read.
      get { return WebApplikasjonsInnstillinger.GetInstance().Spraak; }
    }

    public string Domain
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().Domain; }
    }

    public string DatoFormat
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().DatoFormat; }
    }

    public string TidFormat
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().TidFormat; }
    }

    public string TidFormatMedSekunder
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().TidFormatMedSekunder; }
    }

    public string FilbaneInndataLogg
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().FilbaneInndataLogg; }
    }

    public string MinTidUrl
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().MinTidUrl; }
    }

    public bool FravaersjekkNOR
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().FravaersjekkNOR; }
    }

    public bool RunNewAbsenceCalculation
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().RunNewAbsenceCalculation; }
    }

    public bool LocalApplicationServer
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().LocalApplicationServer; }
    }

    public string WinTidServer
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().WinTidServer; }
    }

    public string SmartClientServer
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().SmartClientServer; }
    }

    public bool Encryption
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().Encryption; }
    }

    public string FilbaneRapporter
    {
      get { return WebApplikasjonsInnstillinger.GetInstance().FilbaneRapporter; }
    }
  }
}
