/*
 * Reads converted table files into dictionaries of BaseData rows keyed by id, and XML files
 * through XmlSerializer. Load gets the file bytes and Parse splits them into rows of cell strings.
 * Row 0 then gives options that choose how ids are made, row 1 gives headers naming public fields,
 * and each later row becomes one object filled by reflection. Once all rows are stored, Process
 * runs on every entry.
 */
using System.Collections.Generic;

using System.Text;
using System.IO;
using System;
using System.Globalization;
using System.Reflection;
using System.Linq;

using System.Xml.Serialization;

using Random = UnityEngine.Random;

/// <summary>
/// A bunch of static methods that parse data source data stored in right sources (Unity assets, originally, as of the time of writing this doc) and return the output.
/// </summary>
public static class ConfigsToData
{
    private class Log : LoggerSingleton<Log> { public Log() { SetLoggerName("Data.Load"); } }

    /// <summary>
    /// The shorter overloads fill in append as false and T as the row type.
    /// </summary>
    public static void Load<T>(ref Dictionary<string, T> result, string from) where T : BaseData
    {
        Load(ref result, from, false, typeof(T));
    }

    public static void Load<T>(ref Dictionary<string, T> result, string from, bool append) where T : BaseData
    {
        Load(ref result, from, append, typeof(T));
    }

    public static void Load<T>(ref Dictionary<string, T> result, string from, Type inheritedType) where T : BaseData
    {
        Load(ref result, from, false, inheritedType);
    }

    /// <summary>
    /// Rows are created as inheritedType and cast to T, so it must be T or derived from it; this
    /// lets one dictionary hold several row subclasses from different sheets.
    /// </summary>
    public static void Load<T>(ref Dictionary<string, T> result, string from, bool append, Type inheritedType) where T : BaseData
    {
        Type rowType = inheritedType;
        // In append mode the existing entries are kept, and a new row with an existing id replaces
        // the old one.
        if (!append)
            result = new Dictionary<string, T> { }; //drop everything unless we're in append mode

        string path = "Converted/" + from + ".yaml.txt";

        byte[] bytes = Util.LoadConfigFile(path);
        List<string> headers = null;

        List<string> options = new List<string>();
        Dictionary<string, FieldInfo> fieldInfos = null;

        List<List<string>> strings = new List<List<string>>(1024);
        Parse(bytes, ref strings);

        int rowNum = -1;
        bool isAutoIdMode = false;
        bool isSubIdMode = false;

        foreach (List<string> list in strings)
        {
            rowNum++;
            if (rowNum == 0)
            {
                // Options are the comma-separated text before the first '!' in row 0's first cell;
                // with no '!' there are no options and ids come from the first cell.
                if (list.Count >= 1 && list.First().ToString().Contains("!"))
                {
                    options = list.First().ToString().Split('!')[0].Split(',').Select(s => s.Trim()).ToList();
                }

                isAutoIdMode = options.Contains("id=auto");
                isSubIdMode = !isAutoIdMode && options.Any(c => c.StartsWith("id=") && c != "id=auto");
            }
            else if (rowNum == 1)
            {
                // A '#' header becomes null, so its column is skipped in every row.
                headers = list;
                //remove commented columns (`#blah` format)
                for (var i = 0; i < headers.Count; i++)
                {
                    if (headers[i].StartsWith("#"))
                    {
                        headers[i] = null;
                    }
                }

                string[] duplicateHeaders = headers.GroupBy(h => h).Where(g => g.Count() > 1 && g.Key != null).Select(g => g.Key).ToArray();
            }
            else
            {
                int col = -1;
                T resultRow = (T)Activator.CreateInstance(rowType);

                foreach (var value in list)
                {
                    col++;

                    string val = value;
                    // A row must not have more cells than the header row, since headers is indexed
                    // by cell position.
                    string fieldName = headers[col];
                    if (string.IsNullOrEmpty(fieldName)) continue;

                    if (fieldInfos == null)
                    {
                        fieldInfos = new Dictionary<string, FieldInfo>();
                    }
                    // Lookups are cached by header name across rows; a header matching no public
                    // field caches null, and the exception that follows is caught, so that column
                    // sets nothing.
                    var fieldInfo = fieldInfos.ContainsKey(fieldName) ? fieldInfos[fieldName] : rowType.GetField(fieldName);
                    fieldInfos[fieldName] = fieldInfo;

                    try
                    {
                        // Enum text must match a member name; any failed parse or conversion is
                        // swallowed and the field keeps its default.
                        if (fieldInfo.FieldType.IsEnum)
                        {
                            fieldInfo.SetValue(resultRow, Enum.Parse(fieldInfo.FieldType, val));
                        }
                        else if (!(val == String.Empty && (fieldInfo.FieldType == typeof(int) || fieldInfo.FieldType == typeof(float) || fieldInfo.FieldType == typeof(bool))))
                        {
                            // InvariantCulture makes "1.5" read as 1.5 whatever the device locale.
                            fieldInfo.SetValue(resultRow, Convert.ChangeType(val, fieldInfo.FieldType, CultureInfo.InvariantCulture));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                string id = null;
                if (isAutoIdMode)
                {
                    // Auto ids continue from the current count, so in append mode 4 kept rows make
                    // the next id "4".
                    id = result.Count.ToString();
                }
                else if (isSubIdMode)
                {
                    var idMerger = options.First(c => c.StartsWith("id=") && c != "id=auto");
                    // With '+' the values are joined with nothing between them, otherwise with
                    // '-': for id=weapon+level, values ak and 2 give ak2; id=weapon-level gives
                    // ak-2.
                    string separator = idMerger.Contains("+") ? "+" : "-";
                    // Each listed name must be a column already read, since values come through
                    // the field cache.
                    var ids = Util.Split(Util.Split(idMerger, "id=")[1], separator).ToList();

                    if (options.Contains("drop-zeroes-in-sub-id"))
                    {
                        // Numeric fields equal to 0 are dropped, so level 0 above gives just ak.
                        ids = ids.Where(f => !((fieldInfos[f].FieldType == typeof(int) || fieldInfos[f].FieldType == typeof(float)) && Convert.ToSingle(fieldInfos[f].GetValue(resultRow)) == 0)).ToList();
                    }

                    // Values that print as an empty string are left out before joining.
                    id = String.Join(separator == "+" ? String.Empty : separator, ids.Select(f => fieldInfos[f].GetValue(resultRow).ToString()).Where(s => s != String.Empty).ToArray());
                }
                else
                {
                    // By default the raw first cell is the id, even if its column is commented
                    // out.
                    id = list.First();
                }

                resultRow.id = id;
                result[id] = resultRow;
            }
        }

        // Entries kept from earlier loads in append mode are processed again.
        foreach (KeyValuePair<string, T> pair in result)
        {
            pair.Value.Process();
        }
    }

    /// <summary>
    /// Reads rows written as [cell, cell, ...]: '[' opens a row, ',' ends a cell, ']' ends the cell
    /// and the row, and text outside brackets is skipped. For example [ 'a, b', c] gives "a, b" and
    /// "c".
    /// </summary>
    private static void Parse(byte[] bytes, ref List<List<string>> result)
    {
        StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8);

        result.Clear();

        bool parsingCell = false;
        bool inQuotes = false;
        // Stays true until the cell's first non-space character, so leading spaces are dropped but
        // trailing ones kept.
        bool trimmingCell = true;

        List<string> currentRow = new List<string>(64);
        StringBuilder currentCell = new StringBuilder();

        while (reader.Peek() >= 0)
        {
            char read = (char)reader.Read();

            if (parsingCell)
            {
                bool isQuote = read == '\'' || read == '"';
                bool isCloseBracket = read == ']';

                // "in quotes" handling
                if (isQuote)
                {
                    if (inQuotes)
                    {
                        inQuotes = false;
                    }
                    else if (trimmingCell)
                    {
                        inQuotes = true;
                    }
                }

                // writing a cell when we are not within a quotes block
                if (!inQuotes)
                {
                    // parsing cell is complete
                    // also, handling arrays
                    if (read == ',' || isCloseBracket)
                    {
                        // A comma ends this cell and begins the next one at once.
                        parsingCell = !isCloseBracket;
                        trimmingCell = true;
                        // Empty brackets still add one empty cell.
                        currentRow.Add(currentCell.ToString());
                        currentCell.Length = 0;
                        if (isCloseBracket)
                        {
                            if (currentRow != null)
                            {
                                result.Add(currentRow);
                                currentRow = null;
                            }
                        }
                        continue; // do not write the char
                    }
                }

                // quote chars are never written
                if (!isQuote)
                {
                    // skip leading whitespace while in 'trimming cell' mode
                    if (!(read == ' ' && trimmingCell))
                    {
                        currentCell.Append(read);
                        trimmingCell = false;
                    }
                }
            }

            // Next cell begin?
            if (!parsingCell)
            {
                bool rowStart = false;
                if (read == '[')
                {
                    rowStart = true;
                    currentRow = new List<string>(64);
                }
                // '[' or ','
                if (rowStart || read == ',')
                {
                    parsingCell = true;
                    inQuotes = false;
                    trimmingCell = true;
                }
            }
        }
    }

    public static void LoadFromXml<T>(ref T obj, string path) where T : class
    {
        LoadFromXml(ref obj, path, null);
    }

    /// <summary>
    /// Deserializes the whole file into a new T that replaces obj; overrides change how members map
    /// to XML.
    /// </summary>
    public static void LoadFromXml<T>(ref T obj, string path, XmlAttributeOverrides overrides) where T : class
    {
        using (MemoryStream ms = new MemoryStream(Util.LoadConfigFile(path)))
        {
            XmlSerializer xs = new XmlSerializer(typeof(T), overrides);
            obj = (T)xs.Deserialize(ms);
        }
    }
}
