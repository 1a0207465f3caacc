/*
 * A BOM loaded from a CSV report. Each row becomes a BomLine, with columns named by the
 * configuration. Loading checks the configuration first, then checks that the file exists. Any
 * failure while reading rows or building lines is rethrown as ConfigException.
 */
using System.Collections.Generic;
using SW.Common.Interfaces;
using SW.Common.Helpers;
using SW.Common.Exceptions;
using System;
using System.IO;

namespace SW.Common.Bom
{
    public class EdaBom : BomBase
    {
        private ILog logger = Logger.LogManager.GetLogger(null);
        /// <summary>
        /// The base receives null, and the configuration is assigned afterwards through the same
        /// BomConfig property.
        /// </summary>
        public EdaBom(IBomConfiguration bomConfig) : base(null)
        {
            BomConfig = bomConfig;
        }

        public void AddBomLine(Dictionary<string, object> row)
        {
            AddBomLine(new BomLine(row, BomConfig));
        }

        /// <summary>
        /// Throws ConfigException for a missing or incomplete configuration and returns false when
        /// the file does not exist. It returns true after adding all rows, appending to any lines
        /// already present. A missing column in a row surfaces here as the wrapped exception.
        /// </summary>
        public bool LoadFromReportFile(string fileName)
        {
            if (BomConfig == null || !IsConfigurationValid(BomConfig))
            {
                throw new Exceptions.ConfigException("BomConfig is invalid");
            }

            logger.Debug($"LoadFromReportFile: Loading from CSV file {fileName}");

            if (!File.Exists(fileName))
            {
                logger.Debug("LoadFromReportFile: File not found - returning empty BOM");
                return false;
            }

            List<string> columns = new List<string>();
            try
            {
                List<Dictionary<string, object>> rows = CsvReaderHelper.Read(fileName, out columns);
                for (int i=0; i < rows.Count; i++)
                {
                    Dictionary<string, object> row = rows[i];
                    AddBomLine(row);
                }

                logger.Debug($"{nameof(LoadFromReportFile)}: Loaded {rows.Count}");
                return true;
            }
            catch (Exception e)
            {
                throw new ConfigException("Csv file read exception", e);
            }
        }

        /// <summary>
        /// Location, PartID and Tag must be non-blank. Function and Quantity may be blank, in which
        /// case BomLine uses "" and 1.
        /// </summary>
        private static bool IsConfigurationValid(IBomConfiguration configuration)
        {
            return !string.IsNullOrWhiteSpace(configuration.Location)
                && !string.IsNullOrWhiteSpace(configuration.PartID)
                && !string.IsNullOrWhiteSpace(configuration.Tag);
        }
    }
}
