using System.Xml.Serialization;

namespace BioBXml
{
    public partial class BioBase
    {
        /// <summary>Method: FactoryXmlOutputData is a factory method for creating and preparing the BioBase with OutputData
        /// for writting bioB-xml files for. This will setup the BioBase and its settings correctly for creating Code Samples.
        /// </summary>
        /// <returns>A BioBase instance with OutputData initiated and some defaults settings for OutputData</returns>
        static public BioBase FactoryXmlOutputData()
        {
            BioBase res = new BioBase();
            // Falls back to "3.0" when the BioBaseVersion app setting is absent.
            res.Version = System.Configuration.ConfigurationManager.AppSettings["BioBaseVersion"] ?? "3.0";
            // OutputData is created here so callers can set Beeper or StatusLeds without a null
            // check.
            res.OutputData = new OutputDataType();

            return res;
        }

        /// <summary>Method: FactoryBeeperOutputData is a factory method for creating a xml-buffer string
        /// with the needed Beeper commands 
        /// </summary>
        /// <param name="pattern">pattern value for the beeper command</param>
        /// <returns>A BioBase instance with the beeper already initiated.</returns>
        static public BioBase FactoryBeeperOutputData(int pattern)
        {
            BioBase res = BioBase.FactoryXmlOutputData();
            // Both Specified flags must be true, or XmlSerializer omits the Pattern and Volume
            // attributes.
            res.OutputData.Beeper = new BeeperType();
            res.OutputData.Beeper.Pattern = pattern;
            res.OutputData.Beeper.PatternSpecified = true;
            // Volume is always 10; only the pattern varies per call.
            res.OutputData.Beeper.Volume = 10;
            res.OutputData.Beeper.VolumeSpecified = true;
            return res;
        }
    }
}
