/*
 * Picks the text language once per run when this component starts. The system language is mapped
 * to a supported TextStorage language, falling back to English. A "-lang eng" or "-lang rus"
 * command-line pair then overrides it. The static flag keeps later instances from repeating this,
 * and the whole step is skipped in the web player.
 */
using UnityEngine;
using Veltelix.Common;

public class Localization : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares it and it stays set across scene loads.
    /// </summary>
    public static bool _isInit;
    
    public void Load(string language){ }
    
    public void Start()
    {
        DebugUtils.DebugAlerts.LogDebugMark("st.loc");
        
        if (!Application.isWebPlayer && !_isInit)
        {
            try {
                switch(Application.systemLanguage)
                {
                    case SystemLanguage.Russian:
                        TextStorage.Language = Language.Russian;
                        break;

                    case SystemLanguage.French:
                        TextStorage.Language = Language.French;
                        break;
                        
                    case SystemLanguage.German:
                        TextStorage.Language = Language.German;
                        break;

                    case SystemLanguage.Spanish:
                        TextStorage.Language = Language.Spanish;
                        break;
                        
                    case SystemLanguage.Portuguese:
                        TextStorage.Language = Language.Portuguese;
                        break;
                
                    case SystemLanguage.English:
                    // Any unlisted system language falls back to English.
                    default:
                        TextStorage.Language = Language.English;
                        break;
                }

                var commandLine = System.Environment.GetCommandLineArgs();
                if (commandLine != null)
                {
                    for (int i = 0; i < commandLine.Length; ++i )
                    {
                        // Each "-lang" pair is applied in order, so the last recognized one wins;
                        // values other than "eng" and "rus" change nothing.
                        if (commandLine[i] == "-lang")
                        {
                            // next index
                            ++i;
                            if (i < commandLine.Length)
                            {

                                string lang = commandLine[i];

                                switch (lang) {
                                    case "eng": Load("eng"); TextStorage.Language = Language.English; break;
                                    case "rus": Load("rus"); TextStorage.Language = Language.Russian; break;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Failed to load laclization");
                Debug.LogError(e);
            }
            
            // Set even after a failure, so detection is not retried.
            _isInit = true;
        }
        
        DebugUtils.DebugAlerts.LogDebugMark("fin.loc");
    }
}
