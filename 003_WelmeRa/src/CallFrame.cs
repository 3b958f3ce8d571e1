/*
 * Holds the state of one call: a function name, next and return tokens, argument count, an object
 * and a call type.
 */
using GenericUtilities;

namespace WelmeRa {
  public class CallFrame {
    string _functionName;
    SilToken _nextIcode;
    SilToken _returnAddress;
    int _numberOfArguments;
    SilObject _nextObject;
    int _typeOfCall;

    public CallFrame () {
    }
  }
}
