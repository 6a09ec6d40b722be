/*
 * Describes a table's fields for migration: it finds fields by name, maps them to CLR types, and
 * turns DateTime values into strings cut to each field's time granularity. The timestamp column
 * always resolves to a built DateTime field, even when Fields does not contain it, because every
 * lookup, type query and format call goes through GetField. MigrationBlacklists merges several
 * blacklist providers into one. It awaits them one at a time in list order and returns the
 * distinct union of their ids.
 */
using CMS.DataPersistence;
using CMS.Unit.DataConfig.Models;
using CMS.Unit.DataConfig.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CMS.Unit.DataConfig.Abstractions
{
    public class MigratorTypeInfo
    {
        public MigratorTypeInfo(List<MigratorFieldInfo> fields)
        {
            this.Fields = fields;
            // Grouping by Id before ToDictionary keeps only the first name for a repeated id, so
            // duplicate ids in the field list do not make construction throw.
            this.IdNameMap = fields.GroupBy(x => x.Id).ToDictionary(x => x.Key, x => x.First().Name);
        }

        public Dictionary<string, string> IdNameMap { get; }
        public List<MigratorFieldInfo> Fields { get; }

        public MigratorFieldInfo GetField(string name)
        {
            // This check runs before the list search, so a field in Fields named like the
            // timestamp is never returned. Each call builds a new instance whose HandleType is
            // Unknow.
            if (name == ModelConst.TimeStampName)
            {
                return new MigratorFieldInfo
                {
                    Type = FieldType.DateTime,
                    Id = ModelConst.TimeStampName,
                    Name = name,
                    HandleType = HandleType.Unknow,
                };
            }

            // Otherwise the first exact, case-sensitive name match wins, and the result is null
            // when nothing matches.
            return Fields.FirstOrDefault(x => x.Name == name);
        }

        public FieldType GetFieldTypeOrUnknow(string name)
        {
            return this.GetField(name)?.Type ?? FieldType.Unknow;
        }

        public HandleType GetHandleTypeOrUnknow(string name)
        {
            return this.GetField(name)?.HandleType ?? HandleType.Unknow;
        }

        /// <summary>
        /// Pads to two digits: 7 gives "07" and 12 gives "12".
        /// </summary>
        private string ConvertInt(int value)
        {
            if (value <= 9)
            {
                return "0" + value;
            }
            else
            {
                return value.ToString();
            }
        }

        public string FormatTime(string name, DateTime time)
        {
            var field = this.GetField(name);
            if (field == null)
            {
                // Unknown names fall back to the full timestamp string instead of failing.
                return DateTimeToStringHelper.ToFullString(time);
            }

            switch (field.HandleType)
            {
                case HandleType.Year:
                    return time.Year.ToString();

                case HandleType.Month:
                    return $"{time.Year}-{ConvertInt(time.Month)}";

                case HandleType.Day:
                    return $"{time.Year}-{ConvertInt(time.Month)}-{ConvertInt(time.Day)}";

                case HandleType.Hour:
                    // For 2024-03-05 09:41 this gives "2024-03-05 09", with no minutes.
                    return $"{time.Year}-{ConvertInt(time.Month)}-{ConvertInt(time.Day)} {ConvertInt(time.Hour)}";

                case HandleType.Minute:
                    return $"{time.Year}-{ConvertInt(time.Month)}-{ConvertInt(time.Day)} {ConvertInt(time.Hour)}:{ConvertInt(time.Minute)}";

                case HandleType.Week:
                    // Week and quarter share the "year-NN" shape, so the third quarter of 2024
                    // gives "2024-03".
                    return $"{time.Year}-{ConvertInt(FieldSettings.GetWeak(time))}";

                case HandleType.Quarter:
                    return $"{time.Year}-{ConvertInt(FieldSettings.GetQuarter(time))}";
            }

            // Reached for Unknow, which the synthetic timestamp field uses, and for any other
            // handle type.
            return DateTimeToStringHelper.ToFullString(time);
        }

        /// <summary>
        /// Returns null both for unknown names and for field types other than DateTime, String or
        /// Number. Number maps to decimal.
        /// </summary>
        public Type GetFieldType(string name)
        {
            var field = this.GetField(name);
            if (field == null)
            {
                return null;
            }

            if (field.Type == FieldType.DateTime)
            {
                return typeof(DateTime);
            }
            if (field.Type == FieldType.String)
            {
                return typeof(string);
            }
            if (field.Type == FieldType.Number)
            {
                return typeof(decimal);
            }

            return null;
        }
    }

    public class MigrationBlacklists : List<IMigrationBlacklistProvider>, IMigrationBlacklistProvider
    {
        public async Task<string[]> GetBlacklistIdsAsync()
        {
            var result = new List<string>();

            foreach (var provider in this)
            {
                result.AddRange(await provider.GetBlacklistIdsAsync());
            }

            // An empty list of providers yields an empty array, and ids reported by more than one
            // provider appear once.
            return result.Distinct().ToArray();
        }
    }
}
