/*
 * Parses comma-separated text into one dictionary per data row keyed by the header row, handing
 * each to a callback in order; ReadCSVFromFile gets the text for a config name from
 * BackendManager.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

using Random = UnityEngine.Random;

public class CSVLoader
{
    public delegate void ProcessLine(Dictionary<string, string> lineDict);

    /// <summary>
    /// Matches a comma only when an even number of quotes follows it, so a quoted "a,b" stays one
    /// field.
    /// </summary>
    private static System.Text.RegularExpressions.Regex csvRegex = new System.Text.RegularExpressions.Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");

    public static void ReadCSVFromFile(string filename, ProcessLine processLine)
    {
        ReadCSVFromString(BackendManager.instance.GetLatestVersionOfConfigFile(filename, false), processLine);
    }

    public static void ReadCSVFromString(string data, ProcessLine processLine)
    {
        using (var reader = new StringReader(data)) {
            // Headers split on every comma without quote handling; field i takes header i, so a
            // row may not exceed the header count, and a repeated header makes Add throw.
            string[] headers = reader.ReadLine().Split(',');
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] splitText = csvRegex.Split(line);
                var lineDict = new Dictionary<string, string>();
                for (int i = 0; i < splitText.Length; ++i) {
                    // Strips every double quote, including ones inside a field's text.
                    lineDict.Add(headers[i], splitText[i].Replace("\"", string.Empty));
                }
                processLine(lineDict);
            }
        }
    }
}
