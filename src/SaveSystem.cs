/*
 * Keeps save values as strings in a dictionary that Values fills from save.txt the first time any
 * method uses it. Setters change only memory until SaveToDisk rewrites the whole file from that
 * dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The game's own save. Values are read once from save.txt in persistentDataPath ("key=value", one
/// a line) and held in memory; SaveToDisk writes them all back.
/// </summary>
public static class SaveSystem {

    static Dictionary<string, string> values;

    static string FilePath {
        get { return Path.Combine(Application.persistentDataPath, "save.txt"); }
    }

    static Dictionary<string, string> Values {
        get {
            if (values == null) {
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath)) {
                    foreach (var line in File.ReadAllLines(FilePath)) {
                        // Splits at the first '=' only, so a value may contain '='. Lines without
                        // one are skipped, and a repeated key keeps its last value.
                        var pair = line.Split('=', 2);
                        if (pair.Length == 2) values[pair[0]] = pair[1];
                    }
                }
            }
            return values;
        }
    }

    public static int GetInt(string key, int defaultValue = 0) {
        int value;
        // A missing key reads as empty text, which fails to parse, so it gives defaultValue, as
        // any non-number does.
        return int.TryParse(GetString(key), out value) ? value : defaultValue;
    }

    public static void SetInt(string key, int value) {
        Values[key] = value.ToString();
    }

    public static string GetString(string key) {
        return Values.ContainsKey(key) ? Values[key] : string.Empty;
    }

    public static void SetString(string key, string value) {
        Values[key] = value;
    }

    public static bool HasKey(string key) {
        return Values.ContainsKey(key);
    }

    public static void SaveToDisk() {
        var lines = new List<string>();
        foreach (var pair in Values) {
            lines.Add(pair.Key + "=" + pair.Value);
        }
        File.WriteAllLines(FilePath, lines);
    }
}
