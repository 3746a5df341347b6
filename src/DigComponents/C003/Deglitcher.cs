/*
 * Debounces a boolean input: each write shifts the value into a 32-bit register. The output turns
 * on after three consecutive true writes and turns off only after enough false writes to clear the
 * whole register.
 */
namespace CircuitSimulator.DigComponents.C003
{
    internal class Deglitcher
    {
        uint _shift_register;
        bool _output;

        public Deglitcher()
        {
            _shift_register = 0;
            _output = false;
        }
        
        public void Reset()
        {
            _shift_register = 0;
            _output = false;
        }
        public bool Deglitch
        {
        get {return _output;}
    
        set {
                // The newest sample is in bit 0, and the oldest bits fall off the top.
                _shift_register = _shift_register << 1;
                if(value)
                    _shift_register |= 1;
                
                // Turning on needs the low three bits all set. Turning off needs the entire
                // register to be zero, which takes 32 false writes after the last true one.
                if (!_output && ((_shift_register & 0x07) == 0x07))
                    _output = true;
                else if (_output && (_shift_register == 0))
                    _output = false;
            }
        }
    }
}
