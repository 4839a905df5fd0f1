/*
 * Loads one embedded INI-style language file into a flat dictionary and looks texts up by
 * language, section and key. SetLanguage replaces the whole table. GetText loads English on first
 * use if the table is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace JaldaRel.Utils
{
  public static class Language
  {
    public enum LangCodes
    {
      EN = 1033,
      DE = 1031,
      SP = 1034,
      FR = 1036,
      IT = 1040,
      Default = 1033
    }

    /// <summary>
    /// Dictionary keys are the language code name followed by the trimmed, upper-cased section and
    /// key, with no separator. Example: key Title in section [Main] for English becomes
    /// ENMAINTITLE.
    /// </summary>
    static private LangCodes _langCode = LangCodes.EN;
    static private Dictionary<string, string> _texts = new Dictionary<string, string>();
    static public string GetText(string Section, string Key)
    {
      if (_texts == null || _texts.Count == 0)
      {
        SetLanguage(LangCodes.EN);
      }

      // Returns null when the key is missing; a null Section or Key throws on Trim.
      string text = null;
      _texts.TryGetValue(string.Format("{0}{1}{2}", _langCode.ToString(), Section.Trim().ToUpper(), Key.Trim().ToUpper()), out text);

      return text;
    }

    static public void SetLanguage(LangCodes LangCode)
    {
      _langCode = LangCode;

      _texts.Clear();

      string sectionRegEx = @"^\[(.*?)\]$";
      // A key line must contain exactly one '='; lines with none or several are skipped. A section
      // line must be bracketed as a whole.
      string keyValueRegEx = @"^([^=]*)?=([^=]*)$";

      string section = null;
      string languageFile = null;

      switch (LangCode)
      {
        case LangCodes.FR:
          languageFile = "French.ini";
          break;
        case LangCodes.DE:
          languageFile = "German.ini";
          break;
        case LangCodes.SP:
          languageFile = "Spanish.ini";
          break;
        case LangCodes.IT:
          languageFile = "Italian.ini";
          break;
        default:
          LangCode = LangCodes.EN;
          languageFile = "English.ini";
          break;
      }

      var asm = Assembly.GetExecutingAssembly();

      // The resource name is the assembly name, then Languages, then the file name. If no such
      // resource exists, the stream is null and the StreamReader constructor throws.
      using (var reader = new StreamReader(asm.GetManifestResourceStream(string.Format("{0}.Languages.{1}", asm.GetName().Name, languageFile))))
      {
        string line = null;
        while ((line = reader.ReadLine()) != null)
        {
          // A literal backslash-n in the file becomes a real line break, and \yyyy becomes the
          // current year.
          line = line.Replace(@"\n", "\n");
          line = line.Replace(@"\yyyy", DateTime.Now.ToString("yyyy"));

          if (Regex.IsMatch(line, sectionRegEx))
          {
            section = Regex.Match(line, sectionRegEx).Groups[1].Value;
          }
          else if (Regex.IsMatch(line, keyValueRegEx) && !string.IsNullOrEmpty(section))
          {
            var match = Regex.Match(line, keyValueRegEx);
            // Key lines before the first section header are ignored; a repeated key overwrites the
            // earlier value.
            _texts[string.Format("{0}{1}{2}", LangCode.ToString(), section.Trim().ToUpper(), match.Groups[1].Value.Trim().ToUpper())] = match.Groups[2].Value;
          }
        }
      }
    }
  }
}
