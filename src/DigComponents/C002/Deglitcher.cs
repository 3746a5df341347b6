/*
 * Debounces a stream of boolean samples: each write shifts one bit into a 32-bit history, the
 * output rises after three consecutive true samples and falls only when the whole history is zero.
 */
namespace CircuitSimulator.DigComponents.C002 {
    class Deglitcher {
        // Fixed window digital filter
        uint _shift_register;
        bool _output;

        public Deglitcher() {
            _shift_register = 0;
            _output = false;
        }
        public void Reset() {
            _shift_register = 0;
            _output = false;
        }
        public bool Deglitch {
            set {
                _shift_register = (_shift_register << 1) + (value ? 1u : 0u);

                if(!_output && (_shift_register & 0b111) == 0b111) {
                    _output = true;
                } else if(_output && _shift_register == 0) {
                    _output = false;
                }
            }
            get { return _output; }
        }
    }
}
