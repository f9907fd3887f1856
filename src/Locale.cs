/*
 * Holds one locale name, read from and written to the XML attribute "name".
 */
using System.Xml.Serialization;

public class Locale {
 private string _localeName;
 [XmlAttribute("name")]
 public string locale {
  get { return _localeName; }
  set { _localeName = value; }
 }
}
