/*
 * Declares contracts for a configuration object and for a property view of it. A config exposes
 * version and type strings, load and upgrade flags, a way to fetch a previous config from a
 * ConfigFile, and a self-check. Properties copy values into a config with ToConfig and read them
 * back with FillByConfig.
 */
namespace Zenriren.Basic {

    public interface IConfig {
        string Version { get; set; }
        string ObjectType { get; set; }
        string ObjectSubType { get; set; }
        bool IsConfigUpgraded { get; }
        bool IsCorrectLoaded { get; }
        void IsCorrectLoaded_Set(bool truefalse);
        ConfigBase.UpgradSaveValues UpgradeSaveValues_Get();
        void UpgradeSaveValues_Set(ConfigBase.UpgradSaveValues val);
        IConfig GetPrev(ConfigFile cxf);
        IConfigProperties GetProperties();
        void SetProperties(IConfigProperties confProp);
        MethodResult CheckConfig();
    }

    public interface IConfigProperties {
        string Title { get; }
        void ToConfig(IConfig cfg);
        void FillByConfig(IConfig cfg);
    }
}
