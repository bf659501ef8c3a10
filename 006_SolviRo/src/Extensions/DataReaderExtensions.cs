/*
 * Reads columns from an IDataReader by name or by ordinal, turning DBNull into a fallback value
 * and converting other values with the Visual Basic Conversions helpers. Two further helpers
 * prepare strings for SQL text. The read methods are independent and do not advance the reader.
 * Any exception during lookup or conversion is swallowed and yields the same fallback as DBNull.
 */
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System;
using System.Data;

namespace SolviRo.Extensions
{
    static class DataReaderExtensions
    {
        /// <summary>
        /// The fallback is always string.Empty; callers cannot supply their own.
        /// </summary>
        public static string ReadNullAsEmptyString(this IDataReader reader, string fieldName)
        {
            {
                var withBlock = reader;
                try
                {
                    // The field is looked up by name twice, once for the DBNull test and once for
                    // conversion.
                    if (withBlock[fieldName] is DBNull)
                        return string.Empty;
                    else
                        return Conversions.ToString(withBlock[fieldName]);
                }
                catch (Exception)
                {
                    // A missing column name or a failed conversion ends up here, so it looks the
                    // same to the caller as a null column.
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// For example, a DBNull column returns returnData, which is 0 unless the caller passes
        /// another value.
        /// </summary>
        public static int ReadNullAsZeroInteger(this IDataReader reader, string fieldName, int returnData = 0)
        {
            {
                var withBlock = reader;
                try
                {
                    if (withBlock[fieldName] is DBNull)
                        return returnData;
                    else
                        return Conversions.ToInteger(withBlock[fieldName]);
                }
                catch (Exception)
                {
                    // A value that cannot be converted, such as the text "abc", returns returnData
                    // instead of throwing.
                    return returnData;
                }
            }
        }
        public static decimal ReadNullAsZeroDecimal(this IDataReader reader, string fieldName, decimal returnData = 0)
        {
            {
                var withBlock = reader;
                try
                {
                    if (withBlock[fieldName] is DBNull)
                        return returnData;
                    else
                        return Conversions.ToDecimal(withBlock[fieldName]);
                }
                catch (Exception)
                {
                    return returnData;
                }
            }
        }

        // leitura por indice de coluna
        public static string ReadStringOrEmpty(this IDataReader reader, int fieldOrdinal, string returndata = "")
        {
            // Ordinal versions behave like the name-based ones, and an out-of-range ordinal also
            // falls back to returndata.
            try
            {
                if (reader[fieldOrdinal] is DBNull)
                    return returndata;
                else
                    return Conversions.ToString(reader[fieldOrdinal]);
            }
            catch (Exception)
            {
                return returndata;
            }
        }
        public static int ReadIntegerOrZero(this IDataReader reader, int fieldOrdinal, int returndata = 0)
        {
            try
            {
                if (reader[fieldOrdinal] is DBNull)
                    return returndata;
                else
                    return Conversions.ToInteger(reader[fieldOrdinal]);
            }
            catch (Exception)
            {
                return returndata;
            }
        }

        public static decimal ReadDecimalOrZero(this IDataReader reader, int fieldOrdinal, decimal returnData = 0)
        {
            try
            {
                if (reader[fieldOrdinal] is DBNull)
                    return returnData;
                else
                    return Conversions.ToDecimal(reader[fieldOrdinal]);
            }
            catch (Exception)
            {
                return returnData;
            }
        }

        /// <summary>
        /// Unless the caller passes returndata, null or unconvertible values give
        /// default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public static DateTime ReadDateTimeOr19000101(this IDataReader reader, int fieldOrdinal, DateTime returndata = default(DateTime))
        {
            try
            {
                if (reader[fieldOrdinal] is DBNull)
                    return returndata;
                else
                    return Conversions.ToDate(reader[fieldOrdinal]);
            }
            catch (Exception)
            {
                return returndata;
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only input becomes string.Empty. Any other text is returned
        /// unchanged, without quoting or escaping.
        /// </summary>
        public static object PrepMySQLString(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                str = string.Empty;
            return str;
        }

        public static object PreparaStr(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                str = string.Empty;
            // Single quotes are doubled and the result is wrapped in quotes, so O'Neil becomes
            // 'O''Neil' and null becomes ''.
            return "'" + str.Replace("'", "''") + "'";
        }
    }
}
