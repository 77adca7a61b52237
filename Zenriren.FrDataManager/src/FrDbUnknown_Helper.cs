/*
 * Serves as the IFrDb_Helper for the Unknown database type, giving it minimal behaviour:
 * validation always fails, defaults are left untouched, created databases are FrDbUnknown
 * instances and the editable properties are just Server and Database.
 */
namespace Zenriren.FrData
{
    public class FrDbUnknown_Helper : IFrDb_Helper
    {
        public FrDbTypeEnum DbType()
        {
            return FrDbTypeEnum.Unknown;
        }

        /// <summary>
        /// Check Config regarding specific DBMS (eg. concreteServername+Database on Mssql)
        /// Other checks (CheckConnection) like filepath, credentials are done in caller
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public Zenriren.Basic.MethodResult CheckConfig(IConfigFrDb cfg)
        {
            // Always reports failure with an error message, whatever the config holds.
            return new Basic.MethodResult(false) { MessageError = "Fehler - Datenbank nicht konfiguriert." };
        }
        public string Get_ConnectionInfo(IConfigFrDb cfg)
        {
            // Only the enum name, since no connection details are used for this type.
            return cfg.DbType.ToString();
        }
        public void Fill_Defaults(IConfigFrDb cfg)
        {

        }
        public FrDb Create_FrDb(IConfigFrDb cfg)
        {
            return new FrDbUnknown(cfg);
        }
        public Zenriren.Basic.IConfigProperties Get_Properties(IConfigFrDb cfg)
        {
            ConfigFrDbProperties_Unknown prop = new ConfigFrDbProperties_Unknown();
            prop.FillByConfig(cfg);
            return prop;
        }
    }

    /// <summary>
    /// FillByConfig copies matching properties in from a config, and ToConfig copies them back,
    /// throwing an InvalidCastException when the target isn't an IConfigFrDb.
    /// </summary>
    public class ConfigFrDbProperties_Unknown : Zenriren.Basic.IConfigProperties
    {
        /// <summary>
        /// Browsable(false) hides the title from property grids, leaving only Server and Database
        /// editable.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string Title
        {
            get
            {
                return "Unknown Database";
            }
        }
        public string Server { get; set; }
        public string Database { get; set; }

        public void FillByConfig(Zenriren.Basic.IConfig sourceCfg)
        {
            Zenriren.Basic.Func.ObjectCopyProperties(sourceCfg, this);
        }

        public void ToConfig(Zenriren.Basic.IConfig targetCfg)
        {
            IConfigFrDb cfg = (IConfigFrDb)targetCfg;
            Zenriren.Basic.Func.ObjectCopyProperties(this, cfg);
        }

    }
}
