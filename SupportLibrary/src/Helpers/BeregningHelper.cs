/*
 * Reads the configured connection string once, splits it into key=value pairs and caches its
 * catalog, server, user and password parts for the four static properties, which start the parse
 * on first read.
 */
using System;
using SupportLibrary.Data;

namespace SupportLibrary.Helpers {
  public static class BeregningHelper {
    private static readonly object Gate = new object();
    static bool _initialized;
    static string _initialCatalog;
    static string _dataSource;
    static string _userName;
    static string _password;

    public static string InitialCatalog { get { if (!_initialized) { lock (BeregningHelper.Gate) { SetUpParams(); } } return _initialCatalog; } }
    public static string DataSource { get { lock (BeregningHelper.Gate) { SetUpParams(); } return _dataSource; } }
    public static string UserName { get { if (!_initialized) { lock (BeregningHelper.Gate) { SetUpParams(); } } return _userName; } }
    public static string Password { get { if (!_initialized) { lock (BeregningHelper.Gate) { SetUpParams(); } } return _password; } }

    /// <summary>
    /// Splits on ';' and then on the first '=' only, so a value containing '=' stays whole; e.g.
    /// "Data Source=srv;Initial Catalog=db" sets _dataSource to "srv" and _initialCatalog to "db".
    /// </summary>
    private static void SetUpParams() {
      IDataHelper helper = DataHelper.GetDataHelperObject();
      if (helper.ConnectionString == null) {
        throw new InvalidOperationException("We can't find out the datasource and initial catalog if the system has not been configured properly. The connection string is NULL.");
      }
      foreach (string v in helper.ConnectionString.Split(';')) {
        string[] keyValue = v.Split(new[] { '=' }, 2);
        // Keys are uppercased but not trimmed; unknown keys and empty segments match no case, and
        // a repeated key keeps its last value.
        switch (keyValue[0].ToUpper()) {
          case "INITIAL CATALOG":
            _initialCatalog = keyValue[1];
            break;
          case "DATA SOURCE":
            _dataSource = keyValue[1];
            break;
          case "UID":
          case "USER ID":
            _userName = keyValue[1];
            break;
          case "PWD":
          case "PASSWORD":
            _password = keyValue[1];
            break;
        }
      }
      // Set only after a full parse, so a thrown exception leaves it false and the next read
      // parses again.
      _initialized = true;
    }
  }
}
