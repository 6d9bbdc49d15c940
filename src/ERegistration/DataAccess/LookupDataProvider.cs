/*
 * Reads lookup tables and the system configuration row, and writes API call log rows, all through
 * DataProviderBase helpers.
 */
using System.Collections.Generic;
using System.Linq;
using GalteTec.Client.Cytebex.ERegistration.Common.Entity;

namespace GalteTec.Client.Cytebex.ERegistration.DataAccess
{
    public class LookupDataProvider : DataProviderBase
    {
        //The rows of the list's table, which is named as its entity, keyed by their [entity]Id
        public static Dictionary<string, T> ListGet<T>() where T : new()
        {
            string table = typeof(T).Name;
            // Keys come by reflection from the property named table plus Id, so T = Product gives
            // ProductId; that property must exist and hold a string, and a duplicate key makes
            // ToDictionary throw.
            return GetList<T>("SELECT * FROM " + table, null).ToDictionary(p => (string)typeof(T).GetProperty(table + "Id").GetValue(p, null));
        }

        public static SystemConfiguration SystemConfigurationGet()
        {
            return GetList<SystemConfiguration>("SELECT * FROM SystemConfiguration", null).FirstOrDefault();
        }

        public static void SystemApiCallLogSave(SystemApiCallLog systemApiCallLog)
        {
            Save("SystemApiCallLog", systemApiCallLog, null);
        }
    }
}
