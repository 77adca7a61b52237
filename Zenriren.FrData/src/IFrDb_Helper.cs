namespace Zenriren.FrData {
  using Zenriren.Basic;

  /// <summary>
  /// Per-type helper: checks settings, fills defaults and creates the database object for one
  /// FrDbTypeEnum kind.
  /// </summary>
  public interface IFrDb_Helper {
    FrDbTypeEnum DbType();

    /// <summary>
    /// Check whether config is valid (Includes the creation of a concrete ConnectionString)
    /// as well as default values. Optionally use "Fill_Defaults()".
    /// </summary>
    /// <param name="cfg"></param>
    /// <returns></returns>
    MethodResult CheckConfig(IConfigFrDb cfg);

    string Get_ConnectionInfo(IConfigFrDb cfg);

    void Fill_Defaults(IConfigFrDb cfg);

    FrDb Create_FrDb(IConfigFrDb cfg);

    IConfigProperties Get_Properties(IConfigFrDb cfg);
  }
}
