using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using Localization;

namespace Bluetooth
{
    /// <summary>
    /// Single shared wrapper around one SpeechSynthesizer, so voice, rate and volume choices apply
    /// to every announcement in the app.
    /// </summary>
    public class VoiceSynth
    {
        private static VoiceSynth _instance;
        private readonly SpeechSynthesizer _synthesizer;
        public static VoiceSynth Instance
        {
            get
            {
                // The lazy check is not locked, so two threads reaching it together could each
                // build a synthesizer; only one instance is kept.
                if (_instance == null)
                    _instance = new VoiceSynth();
                return _instance;
            }
        }
        /// <summary>
        /// Indica si el sintetizador de voz está habilitado.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set => _isEnabled = value;
        }

        /// <summary>
        /// Starts enabled; when false, Speak and SpeakAsync return without speaking, but
        /// StopSpeaking, SetRate and SetVolume still act.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// Obtiene la lista de voces instaladas en el sistema.
        /// </summary>
        public List<InstalledVoice> AllVoices
        {
            get => _allVoices;
            private set => _allVoices = value;
        }

        private List<InstalledVoice> _allVoices = new List<InstalledVoice>();
        /// <summary>
        /// Obtiene la lista de voces habilitadas en el sistema.
        /// </summary>
        public List<InstalledVoice> EnabledVoices
        {
            get => _enabledVoices;
            private set => _enabledVoices = value;
        }

        private List<InstalledVoice> _enabledVoices = new List<InstalledVoice>();
        private VoiceSynth()
        {
            _synthesizer = new SpeechSynthesizer();
            _synthesizer.Volume = 100;
            _synthesizer.Rate = 0;

            LoadVoices();
            SelectDefaultVoice();
        }
        /// <summary>
        /// Actualiza la lista de voces instaladas en el sistema.
        /// </summary>
        public void Refresh()
        {
            LoadVoices();
            SelectDefaultVoice();
        }

        private void LoadVoices()
        {
            try
            {
                AllVoices = _synthesizer.GetInstalledVoices().ToList();
                EnabledVoices = AllVoices.Where(voice => voice.Enabled).ToList();
                foreach (InstalledVoice voice in AllVoices)
                {
                    // Reads VoiceInfo once per voice so that a voice whose info cannot be read
                    // throws here, inside the catch, and both lists are reset to empty.
                    _ = voice.VoiceInfo;
                }
            }
            catch (Exception)
            {
                AllVoices = new List<InstalledVoice>();
                EnabledVoices = new List<InstalledVoice>();
            }
        }

        private void SelectDefaultVoice()
        {
            try
            {
                // Prefers the first enabled voice and falls back to any installed voice; with no
                // voices the synthesizer keeps its own default.
                if (EnabledVoices.Count > 0)
                {
                    _synthesizer.SelectVoice(EnabledVoices[0].VoiceInfo.Name);
                }
                else if (AllVoices.Count > 0)
                {
                    _synthesizer.SelectVoice(AllVoices[0].VoiceInfo.Name);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Obtiene las descripciones de las voces disponibles en el sistema.
        /// </summary>
        public string[] GetVoiceDescriptions(bool includeDisabled = false)
        {
            return (includeDisabled ? AllVoices : EnabledVoices).Select(voice => 
            {
                VoiceInfo voiceInfo = voice.VoiceInfo;
                string name = voiceInfo.Name;
                // Falls back to a fixed text when the voice reports no culture.
                string culture = voiceInfo.Culture?.NativeName ?? StringTable.gqz();
                string gender, status;
                System.Speech.Synthesis.VoiceGender voiceGender = voiceInfo.Gender;
                gender = voiceGender.ToString();    
                status = voice.Enabled ? StringTable.fom() : StringTable.fon();
                return $"{name}{StringTable.flp()}{culture}{StringTable.gra()}{gender}{StringTable.fmu()}{status}";
            }

            ).ToArray();
        }
        /// <summary>
        /// Obtiene los nombres de las voces disponibles en el sistema.
        /// </summary>
        public string[] GetVoiceNames(bool includeDisabled = false)
        {
            return (includeDisabled ? AllVoices : EnabledVoices).Select(voice => voice.VoiceInfo.Name).ToArray();
        }

        /// <summary>
        /// Selecciona la voz a utilizar por nombre.
        /// </summary>
        public void SelectVoice(string voiceName)
        {
            try
            {
                _synthesizer.SelectVoice(voiceName);
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Reproduce un texto mediante síntesis de voz.
        /// </summary>
        public void Speak(string text)
        {
            if (!_isEnabled || string.IsNullOrEmpty(text))
                return;
            try
            {
                // Queues the text and returns at once; calls made while speaking play in order
                // after it.
                _synthesizer.SpeakAsync(text);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reproduce un texto mediante síntesis de voz.
        /// </summary>
        public async Task SpeakAsync(string text)
        {
            if (!_isEnabled || string.IsNullOrEmpty(text))
                return;
            // Speaks synchronously on a pool thread, so the returned task completes only when this
            // text has finished or failed.
            await Task.Run(() =>
            {
                try
                {
                    _synthesizer.Speak(text);
                }
                catch (Exception)
                {
                }
            });
        }
        /// <summary>
        /// Cancela cualquier reproducción de audio en curso.
        /// </summary>
        public void StopSpeaking()
        {
            // Cancels queued and current SpeakAsync output.
            _synthesizer.SpeakAsyncCancelAll();
        }
        /// <summary>
        /// Establece la velocidad de reproducción del sintetizador de voz. (Mayor Velocidad - Menos Tiempo)
        /// </summary>
        public void SetRate(int rate)
        {
            // Value is passed straight through with no clamping; the synthesizer accepts -10 to 10
            // and throws outside that range.
            _synthesizer.Rate = rate;
        }
        /// <summary>
        /// Establece el volumen del sintetizador de voz.
        /// </summary>
        public void SetVolume(int volume)
        {
            // Passed through unchecked; the synthesizer accepts 0 to 100 and throws outside it,
            // and the constructor starts at 100.
            _synthesizer.Volume = volume;
        }
    }
}
