/*
 * Pulls values out of JSON response text using Windows.Data.Json: flat key-to-string dictionaries,
 * arrays of objects as lists of pairs, and typed reads of dictionary entries. JSON keys match a
 * requested key when, after trimming and lowercasing, they equal the lowercased requested key.
 * Parse and lookup failures in the first two methods surface as
 * DeviceCommunicationException(GetResponseJsonError), carrying the key being sought and the raw
 * JSON.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Windows.Data.Json;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    /// <summary>
    /// JSON Helper
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Get data form json
        /// </summary>
        /// <param name="jsonString">json string</param>
        /// <param name="keys">key(s) value in json string</param>
        /// <param name="allowKeyEmpty">true if the key can be empty</param>
        /// <returns>result json data</returns>
        public static Dictionary<string, string> GetDataFromJsonString(string jsonString, IList<string> keys, bool allowKeyEmpty=false)
        {
            var result = new Dictionary<string, string>();
            // Holds the key being processed so that the catch can report it; it stays empty when
            // the failure comes before the loop.
            var jsonKey = string.Empty;
            try
            {
                // Null or empty keys return an empty dictionary without parsing, even when the
                // JSON is invalid.
                if (null == keys || keys.Count == 0)
                {
                    return result;
                }

                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    throw new ArgumentNullException("jsonString");
                }

                // GetObject throws when the top-level value isn't an object; that exception is
                // wrapped by the catch below.
                var jsonObject = JsonValue.Parse(jsonString).GetObject();

                foreach (var key in keys)
                {
                    jsonKey = key;
                    var keyValue = string.Empty;

                    // The JSON key is trimmed but the requested key is not, so JSON key " Name "
                    // matches "name" while requested key " name" matches nothing. A missing key
                    // throws unless allowKeyEmpty is set, in which case the value is an empty
                    // string.
                    if (jsonObject.Count(c => c.Key.Trim().ToLower() == key.ToLower()) == 0 && !allowKeyEmpty)
                    {
                        throw new DeviceCommunicationException(DeviceCommunicationErrorType.GetResponseJsonError, null, string.Format(CultureInfo.CurrentCulture, "Looking forward json key:{0}, original json string:{1}", jsonKey, jsonString));
                    }
                    var kvPairs = jsonObject.Where(c => c.Key.Trim().ToLower() == key.ToLower());

                    if (kvPairs.Count() > 0)
                    {
                        // When several JSON keys differ only in case or spacing, the first one
                        // wins.
                        var jsonResult = kvPairs.First();
                        switch (jsonResult.Value.ValueType)
                        {
                            case JsonValueType.String:
                                keyValue = jsonResult.Value.GetString();
                                break;
                            case JsonValueType.Boolean:
                                // Booleans become "True" or "False". Null, object and array values
                                // fall through and stay "".
                                keyValue = jsonResult.Value.GetBoolean().ToString();
                                break;
                            case JsonValueType.Number:
                                // Numbers are formatted in the current culture, so 1.5 may come
                                // out as "1,5".
                                keyValue = jsonResult.Value.GetNumber().ToString(CultureInfo.CurrentCulture);
                                break;
                            default:
                                break;
                        }
                    }
                    // The stored key is trimmed, so requesting "a" and "a " makes the second Add
                    // throw, and that error is wrapped like the others.
                    result.Add(key.Trim(), keyValue);
                }
            }
            catch (Exception ex)
            {
                // An inner DeviceCommunicationException from the missing-key check is wrapped
                // again here, so that failure is logged twice.
                throw new DeviceCommunicationException(DeviceCommunicationErrorType.GetResponseJsonError, ex, string.Format(CultureInfo.CurrentCulture, "Looking forward json key:{0}, original json string:{1}", jsonKey, jsonString));
            }
            return result;
        }

        /// <summary>
        /// Get array json data from string
        /// </summary>
        /// <param name="jsonString">json string</param>
        /// <param name="keys">keys to return</param>
        /// <param name="allowKeyEmpty">true if the key can be empty</param>
        /// <returns>list of the key value pairs</returns>
        public static List<List<KeyValuePair<string, string>>> GetArrayDataFromJsonString(string jsonString, IList<string> keys, bool allowKeyEmpty = false)
        {
            var result = new List<List<KeyValuePair<string, string>>>();
            var jsonKey = string.Empty;
            try
            {
                if (null == keys || keys.Count == 0)
                {
                    // Unlike GetDataFromJsonString, null or empty keys are an error here.
                    throw new ArgumentNullException("keys");
                }

                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    throw new ArgumentNullException("jsonString");
                }

                var jsonObject = JsonValue.Parse(jsonString).GetObject();

                foreach (var key in keys)
                {
                    jsonKey = key;
                    if (jsonObject.Count(c => c.Key.Trim().ToLower() == key.ToLower()) == 0 && !allowKeyEmpty)
                    {
                        throw new DeviceCommunicationException(DeviceCommunicationErrorType.GetResponseJsonError, null, string.Format(CultureInfo.CurrentCulture, "Looking forward json key:{0}, original json string:{1}", jsonKey, jsonString));
                    }

                    var kvPairs = jsonObject.Where(c => c.Key.Trim().ToLower() == key.ToLower());

                    if (kvPairs.Count() > 0)
                    {
                        var jsonResult = kvPairs.First();
                        // Only array values contribute, and a non-array match is skipped silently.
                        // Each element must be an object, otherwise GetObject throws. Arrays found
                        // for several keys are appended into one result.
                        if (jsonResult.Value.ValueType == JsonValueType.Array)
                        {
                            var arrayObject = jsonResult.Value.GetArray();
                            foreach (var arrayItem in arrayObject)
                            {
                                var list = new List<KeyValuePair<string, string>>();
                                foreach (var kvp in arrayItem.GetObject().ToList())
                                {
                                    // Strings are unquoted; other values use Stringify, so 5 gives
                                    // "5", true gives "true" and a nested object gives its JSON
                                    // text.
                                    list.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value.ValueType == JsonValueType.String ? kvp.Value.GetString() : kvp.Value.Stringify()));
                                }
                                // Empty objects are not added.
                                if (list.Count > 0)
                                {
                                    result.Add(list);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DeviceCommunicationException(DeviceCommunicationErrorType.GetResponseJsonError, ex, string.Format(CultureInfo.CurrentCulture, "Looking forward json key:{0}, original json string:{1}", jsonKey, jsonString));
            }
            return result;
        }

        /// <summary>
        /// Convert Json Value
        /// </summary>
        /// <typeparam name="T">type</typeparam>
        /// <param name="data">data to process</param>
        /// <param name="key">key to get</param>
        /// <returns>value convert</returns>
        public static T GetJsonValueByKey<T>(Dictionary<string, string> data, string key)
        {
            // data[key] throws KeyNotFoundException when the key is absent; that is not caught
            // here.
            if (typeof(T) == typeof(bool))
            {
                var resultBool = false;
                // bool.TryParse ignores case, so both "True" and "true" parse. A failure is logged
                // and returns false.
                var isSuccess = bool.TryParse(data[key], out resultBool);
                if (!isSuccess)
                {
                    ModernLogging.Error(string.Format(CultureInfo.CurrentCulture, "Json key: {0} Looking forward json value type:{1}, original json value :{2}", key, "bool", data[key]));
                }
                return (T)(object)resultBool;
            }
            else if (typeof(T) == typeof(long) || typeof(T) == typeof(int))
            {
                long resultInt = 0;
                // For int, the value must survive the cast: "3000000000" parses as a long but
                // fails the int check. A failure is logged and gives 0, as "1.5" or "1,5" also
                // would.
                var isSuccess = long.TryParse(data[key], out resultInt) && (typeof(T) == typeof(long) || (int)resultInt == resultInt);
                if (!isSuccess)
                {
                    resultInt = 0;
                    ModernLogging.Error(string.Format(CultureInfo.CurrentCulture, "Json key: {0} Looking forward json value type:{1}, original json value :{2}", key, "int", data[key]));
                }
                if (typeof(T) == typeof(long))
                {
                    return (T)(object)resultInt;
                }
                return (T)(object)(int)resultInt;
            }
            // Any other T is a direct cast of the string, which succeeds only when T is string or
            // object.
            return (T)(object)data[key];
        }
    }
}
