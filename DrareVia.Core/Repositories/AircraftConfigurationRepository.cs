/*
 * Builds an aircraft's configuration by merging two stores: the ZVARIABLES table read through the
 * default persistence context, and per-aircraft override rows in the USER context's VARIABLE
 * table, where user values win. GetConfigurationForAircraftId turns the merged name/value
 * dictionary into an AircraftConfiguration. SaveAircraftConfiguration reads that same merged view
 * back to decide what to write. Names are stored wrapped in dollar signs and compared with the
 * dollar signs trimmed. Flags and the speed unit are stored as "1" or "0". RestoreDefaults can
 * delete the overrides so that the ZVARIABLES values show through again.
 */
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using DrareVia.Core.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DrareVia.Core.Extensions;

namespace DrareVia.Core.Repositories
{
    /// <summary>
    /// Every read goes through GetAircraftConfiguration, so each result reflects both stores as
    /// they are at the moment of the call.
    /// </summary>
    public class AircraftConfigurationRepository : IAircraftConfigurationRepository
    {
        private IDSPersistence persistence;
        public AircraftConfigurationRepository(IDSPersistence persistence)
        {
            this.persistence = persistence;
        }
        /// <summary>
        /// Returns null only when neither store has a row for the aircraft. Otherwise every key
        /// listed below must be present in the dictionary, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public AircraftConfiguration GetConfigurationForAircraftId(int aircraftId)
        {
            var acDictionary = GetAircraftConfiguration(aircraftId);

            if (acDictionary.Count == 0)
            {
                return null;
            }

            // Flag properties are true only for the exact string "1". KNOTS maps "1" to
            // Speed.Knots and any other value, including an empty string, to Speed.Mph.
            return new AircraftConfiguration() {
                KNOTS = acDictionary["KNOTS"] == "1" ? Speed.Knots : Speed.Mph,
                ME = acDictionary["ME"] == "1",
                FLAPS = acDictionary["FLAPS"] == "1",
                RG = acDictionary["RG"] == "1",
                VX = acDictionary["VX"],
                VY = acDictionary["VY"],
                VS0 = acDictionary["VS0"],
                VS1 = acDictionary["VS1"],
                VNO = acDictionary["VNO"],
                VNE = acDictionary["VNE"],
                VA = acDictionary["VA"],
                VGLIDE = acDictionary["VGLIDE"],
                VFE = acDictionary["VFE"],
                VLE = acDictionary["VLE"],
                VLO = acDictionary["VLO"],
                VMC = acDictionary["VMC"],
                VYSE = acDictionary["VYSE"],
                VXSE = acDictionary["VXSE"],
                VSSE = acDictionary["VSSE"],
                OILCAP = acDictionary["OILCAP"],
                OILMIN = acDictionary["OILMIN"],
                MGW = acDictionary["MGW"],
                ENDURANCE = acDictionary["ENDURANCE"],
                VOLT = acDictionary["VOLT"],
                VAT = acDictionary["VAT"],
                FUELCAPS = acDictionary["FUELCAPS"],
                FUELCAPX = acDictionary["FUELCAPX"],
                USEFUELS = acDictionary["USEFUELS"],
                USEFUELX = acDictionary["USEFUELX"],
                SVCEIL = acDictionary["SVCEIL"],
                USELOAD = acDictionary["USELOAD"],
                MAXBAGS = acDictionary["MAXBAGS"],
                WINGLOAD = acDictionary["WINGLOAD"],
                PWRLOAD = acDictionary["PWRLOAD"],
                RUNUPRPM = acDictionary["RUNUPRPM"],
                MAGDROP = acDictionary["MAGDROP"],
                MAGDIFF = acDictionary["MAGDIFF"],
                MAXOILT = acDictionary["MAXOILT"],
                MINOILP = acDictionary["MINOILP"],
                MAXOILP = acDictionary["MAXOILP"],
                XWIND = acDictionary["XWIND"],
                ENGINE = acDictionary["ENGINE"],
                PROPELLER = acDictionary["PROPELLER"],
                WINGSPAN = acDictionary["WINGSPAN"],
                LENGTH = acDictionary["LENGTH"],
                HEIGHT = acDictionary["HEIGHT"],
                CLIMBSPEED = acDictionary["CLIMBSPEED"],
                ENRCLIMBSPEED = acDictionary["ENRCLIMBSPEED"],
                OILPRESS = acDictionary["OILPRESS"],
                GPH = acDictionary["GPH"],
                HP = acDictionary["HP"]
            };
        }

        /// <summary>
        /// Writes to the USER store only, as one batch. Before the write, the merged configuration
        /// is compared with the new one.
        /// </summary>
        public void SaveAircraftConfiguration(AircraftConfiguration newConfiguration, int aircraftId)
        {            
            var cmdList = new List<string>();            
            var configurationFromDb = GetConfigurationForAircraftId(aircraftId);

            // If configurationFromDb is null then there were no specific data for this aircraft originally, 
            // means that we have created a copy, so we should save the whole configuration as new
            if (configurationFromDb != null)
            {
                // The result lists the properties that differ, and each item's ValB is the value
                // that gets written.
                var compareResult = configurationFromDb.DetailedCompare(newConfiguration);
                if (!compareResult.Any()) // if there is no changes, there is no point keep going
                    return;

                // Chooses between update and insert by whether VARIABLE already has a row for that
                // name. A value that differs only from its ZVARIABLES default therefore becomes a
                // new override row.
                var variables = persistence.Context["USER"].RunQuery(string.Format("SELECT NAME, VALUE FROM VARIABLE WHERE AIRCRAFTID={0}", aircraftId));

                foreach (var item in compareResult)
                {
                    string dbValue = GetDbValue(item.ValB);

                    if (variables.Any(r => r["NAME"].ToString().Trim('$') == item.PropertyName)) // it is an update
                        cmdList.Add(string.Format("UPDATE VARIABLE SET VALUE = '{0}' WHERE NAME='${1}$' AND AIRCRAFTID={2}", dbValue, item.PropertyName, aircraftId));
                    else // or it is a new insert for current userdb and aircraft
                        cmdList.Add(string.Format("INSERT INTO VARIABLE (NAME, VALUE, AIRCRAFTID) VALUES ('${0}$', '{1}', {2})", item.PropertyName, dbValue, aircraftId));
                }
            }
            else
            {
                // With no stored configuration at all, every public instance property is inserted.
                // A null property value is saved as an empty string.
                var propertyList = newConfiguration.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (var prop in propertyList)
                {
                    var val = prop.GetValue(newConfiguration) ?? string.Empty;
                    cmdList.Add(string.Format("INSERT INTO VARIABLE (NAME, VALUE, AIRCRAFTID) VALUES ('${0}$', '{1}', {2})", prop.Name, GetDbValue(val), aircraftId));
                }
            }

            persistence.Context["USER"].RunBatch(cmdList);
        }

        /// <summary>
        /// Encodes a value the way GetConfigurationForAircraftId decodes it: true becomes "1" and
        /// false "0", Speed.Knots becomes "1" and Mph "0". Any other value is turned into a string
        /// with each single quote doubled so it fits inside a quoted SQL literal, so O'Hare becomes
        /// O''Hare.
        /// </summary>
        private string GetDbValue(object value)
        {
            string dbValue = string.Empty;

            if (value is bool isSet)
                dbValue = isSet ? "1" : "0";
            else if (value is Speed speed)
                dbValue = speed == Speed.Knots ? "1" : "0";
            else
                dbValue = value.ToString().Replace("'", "''");

            return dbValue;
        }

        /// <summary>
        /// Merge rule: when ZVARIABLES has rows, only their names make up the result, and a
        /// VARIABLE row with the same trimmed name replaces the value. For example, ZVARIABLES
        /// $VX$=60 with VARIABLE $VX$=65 gives VX "65". VARIABLE rows whose names are missing from
        /// ZVARIABLES are ignored in that case.
        /// </summary>
        private Dictionary<string, string> GetAircraftConfiguration(int aircraftId)
        {
            var acDictionary = new Dictionary<string, string>();
            var configList = persistence.RunQuery(string.Format("SELECT ZVARNAME, ZVARVALUE FROM ZVARIABLES WHERE ZAIRCRAFT={0}", aircraftId)); // first, we have to get the data from tabular table

            var userDbConfig = persistence.Context["USER"].RunQuery(string.Format("SELECT NAME, VALUE FROM VARIABLE WHERE AIRCRAFTID={0}", aircraftId));

            // if the data we have got from tabular table have any records, then we iterate through it and add into resulting dictionary
            if (configList.Any())
            {
                foreach (var q in configList)
                {
                    var variableName = q["ZVARNAME"].ToString().Trim('$');
                    var val = string.Empty;

                    // but as soon as we have found VARIABLE entry in userdb corresponding to record with same variablename,
                    // we take it's value instead and put it inside the resulting dictionary
                    if (userDbConfig.Any(r => r["NAME"].ToString().Trim('$') == variableName))                    
                        val = userDbConfig.First(r => r["NAME"]?.ToString().Trim('$') == variableName)["VALUE"]?.ToString();                   
                    else
                        val = q["ZVARVALUE"]?.ToString();

                    // A later row with the same name overwrites an earlier one, and a null value
                    // is stored as an empty string.
                    acDictionary[variableName] = val ?? string.Empty;
                }
            }
            else
            {
                // if data from the tabular table is empty, then we just interate through VARIABLE and append the resultinal dictionary
                foreach (var q in userDbConfig)
                {
                    var variableName = q["NAME"].ToString().Trim('$');
                    // Looks the name up again with First, so if VARIABLE holds duplicate names,
                    // the first row's value is used for every one of them.
                    var val = userDbConfig.First(r => r["NAME"]?.ToString().Trim('$') == variableName)["VALUE"]?.ToString();
                    acDictionary[variableName] = val ?? string.Empty;
                }
            }            
            return acDictionary;
        }

        /// <summary>
        /// Ids of 1000 and above keep their VARIABLE rows, so for them this simply reloads the
        /// current configuration.
        /// </summary>
        public AircraftConfiguration RestoreDefaults(int aircraftId)
        {
            if (aircraftId < 1000) // Remove stored data for this aicraft ONLY if the aircraft is standard one
                persistence.Context["USER"].RunQuery(string.Format("DELETE FROM VARIABLE WHERE AIRCRAFTID={0}", aircraftId));

            return GetConfigurationForAircraftId(aircraftId);
        }

        /// <summary>
        /// An aircraft with no configuration in either store counts as single-engine.
        /// </summary>
        public bool IsAircraftMultiEngine(int aircraftId)
        {
            var configuration = GetConfigurationForAircraftId(aircraftId);

            if (configuration == null)
                return false;

            return configuration.ME;
        }
    }
}
