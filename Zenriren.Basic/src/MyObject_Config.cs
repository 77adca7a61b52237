/*
 * Base class and worked examples for versioned client configuration objects. ConfigBase keeps a
 * load flag and a record of the version the configuration was saved with. It compares that record
 * with the IConfig.Version of the concrete class to tell whether an upgrade happened. In the
 * ConfigExample classes, each newer version's GetPrev reads its predecessor from a ConfigFile,
 * passes both objects to Func.ObjectCopyProperties, carries the saved-version record across and
 * maps renamed properties by hand. ConfigPp is a concrete configuration holding log4net and
 * project path settings.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Zenriren.Basic
{
    /// <summary>
    /// Basis Klasse für Client Configuration
    /// </summary>
    public class ConfigBase
    {

        /// <summary>
        /// Values kept across an upgrade; BaseVersion holds the version the stored configuration
        /// had and is empty until set.
        /// </summary>
        public class UpgradSaveValues
        {
            public string BaseVersion = "";
        }
        bool _isCorrectLoaded = false;
        UpgradSaveValues _upgradeSaveValues= new UpgradSaveValues();

        [Browsable(false)]
        public bool IsConfigUpgraded
        {
            get
            {
                // While BaseVersion is still empty, this reports an upgrade for any non-empty
                // version. For example, a ConfigExample (Version 1_2) carrying BaseVersion 1_1
                // returns true.
                if (_upgradeSaveValues.BaseVersion != ( this as IConfig).Version)
                {
                    return true;
                }
                return false;

            }
        }
        [Browsable(false)]
        public bool IsCorrectLoaded
        {
            get { return _isCorrectLoaded; }
            
        }
        /// <summary>
        /// The only way to change IsCorrectLoaded, since its property has no setter.
        /// </summary>
        public void IsCorrectLoaded_Set(bool truefalse)
        {
            _isCorrectLoaded = truefalse;
        }


        /// <summary>
        /// CheckConfig, GetPrev and GetProperties throw unless a derived class supplies them.
        /// </summary>
        public virtual MethodResult CheckConfig()
        {
            throw new Exception("CheckConfig not Implemented.");
        }

        public UpgradSaveValues UpgradeSaveValues_Get()
        {
            return _upgradeSaveValues;
        }
        public void UpgradeSaveValues_Set(UpgradSaveValues val)
        {
            _upgradeSaveValues = val;
        }



        public virtual IConfig GetPrev(ConfigFile cxf)
        {
            throw new Exception("GetPrev not Implemented");
        }
        public virtual IConfigProperties GetProperties()
        {
            throw new Exception("GetProperties not Implemented.");
        }
        /// <summary>
        /// Hands this configuration to the properties object, which writes its values into it; the
        /// cast requires this object to implement IConfig.
        /// </summary>
        public virtual void SetProperties(IConfigProperties confProp)
        {
            confProp.ToConfig((IConfig)this);

        }


    }

    public class ConfigSimpleExample : ConfigBase, IConfig
    {


        public string Version
        {
            get { return "1"; }
            // The setters here ignore assigned values, so every reader sees the getter's constant.
            set { }
        }

        public string ObjectType
        {
            // GetCurrentMethod is this getter, so the result is the name of the class declaring
            // it, ConfigSimpleExample.
            get { return MethodBase.GetCurrentMethod().DeclaringType.Name; }
            set { }
        }
        public string ObjectSubType
        {
            get { return ""; }
            set { }
        }
        public string ExampleProperty { get; set; }

        public ConfigSimpleExample()
        {

            ExampleProperty = "Foo";
        }

    }


    // Sowohl die Version wie auch der Objecttyp müssen zum Abgleich beim Laden des XML gesetzt werden!
    public class ConfigExampleBase : ConfigBase
    {
        public string ObjectType
        {
            // The declaring type of this getter is ConfigExampleBase, so every ConfigExample class
            // derived from it reports ObjectType as ConfigExampleBase.
            get { return MethodBase.GetCurrentMethod().DeclaringType.Name; }
            set { }
        }
        public string ObjectSubType
        {
            get { return ""; }
            set { }
        }

    }
    // Beispiel Upgrade Funktion im neusten Update config Objekt
    public class ConfigExample : ConfigExampleBase, IConfig
    {


        public string Version
        {
            get { return "1_2"; }
            set { }
        }

        public string ConfAgDir { get; set; }

        public ConfigExample()
        {

            ConfAgDir = @"c:\temp";
        }
        /// <summary>
        /// Upgrade step from 1_1 to 1_2; each GetPrev in this chain covers exactly one version step
        /// and builds a new object of its own version.
        /// </summary>
        public IConfig GetPrev(ConfigFile cxf)
        {


            // The 1_1 object stores its directory in ConfugDir, which has no same-named property
            // here, so it is assigned to ConfAgDir by hand after the copy.
            ConfigExample_1_1 pr = cxf.Get<ConfigExample_1_1>();
            // getprop
            ConfigExample c = new ConfigExample();

            Func.ObjectCopyProperties(pr, c);
            // Keeps the predecessor's saved-version record, so IsConfigUpgraded on the result
            // still compares against the version originally stored.
            c.UpgradeSaveValues_Set(pr.UpgradeSaveValues_Get());

            // or manualy


            c.ConfAgDir = pr.ConfugDir;

            return c;
        }

    }
    public class ConfigExample_1_1 : ConfigExampleBase, IConfig
    {


        public string Version
        {
            get { return "1_1"; }
            set { }
        }

        public string ConfugDir { get; set; }

        public ConfigExample_1_1()
        {
            ConfugDir = @"c:\temp";
        }
        public IConfig GetPrev(ConfigFile cxf)
        {


            // Same pattern one step lower: ConfigDir of 1_0 becomes ConfugDir of 1_1.
            ConfigExample_1_0 pr = cxf.Get<ConfigExample_1_0>();
            // getprop
            ConfigExample_1_1 c = new ConfigExample_1_1();

            Func.ObjectCopyProperties(pr, c);
            c.UpgradeSaveValues_Set(pr.UpgradeSaveValues_Get());

            // or manualy


            c.ConfugDir = pr.ConfigDir;

            return c;

        }

    }
    // Das Config Objekt wird 1 Version später geändert.
    public class ConfigExample_1_0 : ConfigExampleBase, IConfig
    {


        public string Version
        {
            get { return "1_0"; }
            set { }
        }

        public string ConfigDir { get; set; }
        public ConfigExample_1_0()
        {
            ConfigDir = @"c:\temp1_0";

        }

        public IConfig GetPrev(ConfigFile cxf)
        {


            // ConfigExample_0 has no directory property, so no rename follows the copy and only
            // the saved-version record is carried over by hand.
            ConfigExample_0 pr = cxf.Get<ConfigExample_0>();
            // getprop
            ConfigExample_1_0 nv = new ConfigExample_1_0();

            Func.ObjectCopyProperties(pr, nv);
            nv.UpgradeSaveValues_Set(pr.UpgradeSaveValues_Get());



            return nv;

        }

    }
    public class ConfigExample_0 : ConfigExampleBase, IConfig
    {


        public string Version
        {
            get { return "1_0"; }
            set { }
        }


        public ConfigExample_0()
        {
        }



    }
    public class ConfigPp : ConfigBase, IConfig
    {

        public string ObjectType
        {
            get { return MethodBase.GetCurrentMethod().DeclaringType.Name; }
            set { }
        }
        /// <summary>
        /// Unlike the examples, ObjectSubType here is an ordinary auto-property that keeps what is
        /// assigned.
        /// </summary>
        public string ObjectSubType { get;  set; }

        public string Version
        {
            get { return "1"; }
            set { }
        }

        public string Log4net_ConfigFile { get; set; }

        public string Log4net_ConfigTester { get; set; }
        
        
        public string ProjektBasePath { get; set; }

        /// <summary>
        /// Starts every setting as an empty string rather than null.
        /// </summary>
        public ConfigPp()
        {

            Log4net_ConfigFile = "";
            Log4net_ConfigTester = "";
            ProjektBasePath = "";

        }
    }




}
