/*
 * Carries the outcome of a database call: Result, a returned value, and the server's error code
 * and message. IsError is true when the code is not 0 or when any message, even an empty one, is
 * present. IsOpen only tests for error code -1.
 */
namespace DbServices
{
    public class DatabaseReturnValue
    {
        private long        _result = -1;
        private object      _retValue = null;
        private int         _errCode = 0;
        private string      _errMessage = null;

        public DatabaseReturnValue()
        {
        }

        /// <summary>
        /// retValue is stored boxed as a long in ReturnValue, and Result keeps its default of -1.
        /// </summary>
        public DatabaseReturnValue(long retValue, int errCode, string errMessage)
        {
            _retValue = retValue;
            _errCode = errCode;
            _errMessage = errMessage;
        }

        public long Result {
            get { return _result; }
            set { _result = value; }
        }

        // This holds the valued return from SP
        public object ReturnValue {
            get { return _retValue; }
            set { _retValue = value; }
        }

        // This holds the database server error code
        public int ErrorCode {
            get { return _errCode; }
            set { _errCode = value; }
        }

        // This holds the database server error message
        public string ErrorMessage {
            get { return _errMessage; }
            set { _errMessage = value; }
        }

        public bool IsError {
            get { 
                if (_errCode == 0 && _errMessage == null) return false;
                return true; 
            }
        }

        public bool IsOpen {
            get {
                if (_errCode == -1) return true;
                return false;
            }
        }

    }
}
