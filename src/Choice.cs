/*
 * A panel button that may ask for confirmation. With confirm on, the first press only arms it,
 * swapping the label for the prompt and lighting the highlight, and a second press within
 * Constants.Panel.Confirm of the first goes through. Refresh has to be called as time passes so an
 * expired arm falls back to the plain label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MuchBetterEmotes
{
    internal sealed class Choice
    {
        private const string SureText = "Sure?";
        private readonly TMP_Text _label;
        private readonly GameObject _light;
        private readonly string _text;
        private bool _armed;
        private bool _shown;
        private float _armTime;

        public Choice(Transform content, string path, string text)
        {
            Button = content.Find(path).GetComponent<Button>();
            _label = content.Find(path + "/Label").GetComponent<TMP_Text>();
            _light = content.Find(path + "/Highlight").gameObject;
            _text = text;
        }

        public Button Button { get; }

        /// <summary>
        /// Returns whether the action should run. For example, a press at 5 with confirm arms the
        /// button and returns false. A second press at 5.3, still inside the window, returns true
        /// and disarms it.
        /// </summary>
        public bool Press(float now, bool confirm)
        {
            bool press = !confirm || IsArmed(now);
            _armed = !press;
            if (_armed) _armTime = now;
            Refresh(now);
            return press;
        }

        public void Refresh(float now)
        {
            bool armed = IsArmed(now);
            if (armed == _shown) return;
            _shown = armed;
            _label.text = armed ? SureText : _text;
            _light.SetActive(armed);
        }

        public void Reset()
        {
            _armed = false;
            _shown = false;
            _label.text = _text;
            _light.SetActive(false);
        }

        private bool IsArmed(float now)
        {
            return _armed && now - _armTime <= Constants.Panel.Confirm;
        }
    }
}
