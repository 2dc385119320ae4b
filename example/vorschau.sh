#!/bin/bash
# Stellt einen Vorschau-Job (Ausgabe/Ziel 1) in die Warteschlange, wie das aufrufende Programm es tut,
# und startet CRRUN12. Die Datenbank kommt aus db/setup.sh.
cd "$(dirname "$0")/.."
RPT="$PWD/example/Beispiel.rpt"
csharp -e '
var hkcu = Microsoft.Win32.Registry.CurrentUser;
var counter = hkcu.CreateSubKey(@"Software\Belsafen\CRRUN12\COUNTER");
int n = System.Convert.ToInt32((string)counter.GetValue("JOBNR_MAX", "0")) + 1;
System.Action<string, string, string> Setze = (abschnitt, name, wert) => {
	var k = hkcu.CreateSubKey(@"Software\Belsafen\CRRUN12_" + n + @"\" + abschnitt);
	k.SetValue(name, wert); k.Close();
};
Setze("Ausgabe", "Ziel", "1");
Setze("Report", "DateiName", "'"$RPT"'");
Setze("Report", "DatenbankArt", "MYSQL");
Setze("Report", "Server", "localhost");
Setze("Report", "Alias", "localhost");
Setze("Report", "Datenbank", "crrun12");
Setze("Report", "User", "crrun12");
Setze("Report", "Passwort", "crrun12");
Setze("Formel", "Titel", "Beispiel-Vorschau");
Setze("Formel", "UserKurzname", "MUSTER");
Setze("Formel", "Filter", "Nur Kunden");
Setze("Selection", "Count", "1");
Setze("Selection", "0", "{ADRESSEN.ORT} = \"Bern\"");
counter.SetValue("JOBNR_MAX", n.ToString());
if (counter.GetValue("JOBNR_ERLEDIGT") == null) counter.SetValue("JOBNR_ERLEDIGT", "0");
counter.Close();
print("Job " + n + " eingestellt");
'
MONO_IOMAP=all mono src/bin/Debug/net48/CRRUN12.exe "$@"
