namespace Privivan.Risiko.ScreeningStrassen.UI {
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class RescDe {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal RescDe() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Privivan.Risiko.ScreeningStrassen.UI.RescDe", typeof(RescDe).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Ausgabedatei {
            get {
                return ResourceManager.GetString("Ausgabedatei", resourceCulture);
            }
        }
        
        internal static string Ausgabedatei_angeben {
            get {
                return ResourceManager.GetString("Ausgabedatei_angeben", resourceCulture);
            }
        }
        
        internal static string Ausserhalb_Bereich_0_1 {
            get {
                return ResourceManager.GetString("Ausserhalb_Bereich_0_1", resourceCulture);
            }
        }
        
        internal static string Berechnen {
            get {
                return ResourceManager.GetString("Berechnen", resourceCulture);
            }
        }
        
        internal static string Beschreibung {
            get {
                return ResourceManager.GetString("Beschreibung", resourceCulture);
            }
        }
        
        internal static string Beschreibungskolonnen_anzeigen {
            get {
                return ResourceManager.GetString("Beschreibungskolonnen_anzeigen", resourceCulture);
            }
        }
        
        internal static string Eingabedatei {
            get {
                return ResourceManager.GetString("Eingabedatei", resourceCulture);
            }
        }
        
        internal static string Eingabedatei_angeben {
            get {
                return ResourceManager.GetString("Eingabedatei_angeben", resourceCulture);
            }
        }
        
        internal static string Eingabedatei_existiert_nicht {
            get {
                return ResourceManager.GetString("Eingabedatei_existiert_nicht", resourceCulture);
            }
        }
        
        internal static string Eingabefeld {
            get {
                return ResourceManager.GetString("Eingabefeld", resourceCulture);
            }
        }
        
        internal static string Einheit {
            get {
                return ResourceManager.GetString("Einheit", resourceCulture);
            }
        }
        
        internal static string Elemente {
            get {
                return ResourceManager.GetString("Elemente", resourceCulture);
            }
        }
        
        internal static string Fehlende_Daten {
            get {
                return ResourceManager.GetString("Fehlende_Daten", resourceCulture);
            }
        }
        
        internal static string Fehler {
            get {
                return ResourceManager.GetString("Fehler", resourceCulture);
            }
        }
        
        internal static string Feld {
            get {
                return ResourceManager.GetString("Feld", resourceCulture);
            }
        }
        
        internal static string Gefaehrdungen {
            get {
                return ResourceManager.GetString("Gefaehrdungen", resourceCulture);
            }
        }
        
        internal static string HA_Rechner {
            get {
                return ResourceManager.GetString("HA_Rechner", resourceCulture);
            }
        }
        
        internal static string Indikator {
            get {
                return ResourceManager.GetString("Indikator", resourceCulture);
            }
        }
        
        internal static string Kolonne {
            get {
                return ResourceManager.GetString("Kolonne", resourceCulture);
            }
        }
        
        internal static string Kolonnen_nicht_selektiert {
            get {
                return ResourceManager.GetString("Kolonnen_nicht_selektiert", resourceCulture);
            }
        }
        
        internal static string Kolonnen_selektieren {
            get {
                return ResourceManager.GetString("Kolonnen_selektieren", resourceCulture);
            }
        }
        
        internal static string Leitstoff {
            get {
                return ResourceManager.GetString("Leitstoff", resourceCulture);
            }
        }
        
        internal static string Methodische_Parameter {
            get {
                return ResourceManager.GetString("Methodische_Parameter", resourceCulture);
            }
        }
        
        internal static string Nur_selektierte_Elemente {
            get {
                return ResourceManager.GetString("Nur_selektierte_Elemente", resourceCulture);
            }
        }
        
        internal static string Nur_selektierte_Gefaehrdungen {
            get {
                return ResourceManager.GetString("Nur_selektierte_Gefaehrdungen", resourceCulture);
            }
        }
        
        internal static string Nur_ungueltige_Kolonnen {
            get {
                return ResourceManager.GetString("Nur_ungueltige_Kolonnen", resourceCulture);
            }
        }
        
        internal static string Resultat_fuer_gueltige_Kolonnen {
            get {
                return ResourceManager.GetString("Resultat_fuer_gueltige_Kolonnen", resourceCulture);
            }
        }
        
        internal static string Tabellenblatt {
            get {
                return ResourceManager.GetString("Tabellenblatt", resourceCulture);
            }
        }
        
        internal static string Ungueltige_Kolonnen {
            get {
                return ResourceManager.GetString("Ungueltige_Kolonnen", resourceCulture);
            }
        }
        
        internal static string Ungueltige_Kolonnen_gefunden {
            get {
                return ResourceManager.GetString("Ungueltige_Kolonnen_gefunden", resourceCulture);
            }
        }
        
        internal static string Ungueltige_Serie {
            get {
                return ResourceManager.GetString("Ungueltige_Serie", resourceCulture);
            }
        }
        
        internal static string Ungueltiges_Ausmass {
            get {
                return ResourceManager.GetString("Ungueltiges_Ausmass", resourceCulture);
            }
        }
        
        internal static string Wert {
            get {
                return ResourceManager.GetString("Wert", resourceCulture);
            }
        }
        
        internal static string Zeile {
            get {
                return ResourceManager.GetString("Zeile", resourceCulture);
            }
        }
    }
}
