/*
 * Holds the outcome of one execution: how it ended, whether the call and any rule succeeded, and
 * the errors and output lines gathered along the way.
 */
using System.Collections.Generic;

namespace WelmeRa
{
    public class SilResult
    {
        private bool _callResult = false;
        private bool _ruleResult = false; // Any rule worked.
        private bool _isRuleActive = false;
        private ExecutionResultType _resultType = ExecutionResultType.invalid;
        private ErrorManager _errors = new ErrorManager();
        private List<string> _output = new List<string>();

        public bool CallResult { get { return _callResult; } set { _callResult = value; } }
        public ExecutionResultType ResultType { get { return _resultType; } set { _resultType = value; } }
        public bool IsRuleActive { get { return _isRuleActive; } }
        public ErrorManager Errors { get { return _errors; } }
        public List<string> Output { get { return _output; } }
        /// <summary>
        /// Setting RuleResult, to either value, also marks a rule as active, and nothing in this
        /// class clears that flag again.
        /// </summary>
        public bool RuleResult { get { return _ruleResult; } set { _ruleResult = value; _isRuleActive = true; } }

        /// <summary>
        /// Only the result type goes back to invalid; the call and rule flags, the errors and the
        /// output are all kept.
        /// </summary>
        public void Reset()
        {
            _resultType = ExecutionResultType.invalid;
        }
        #region Enums
        public enum ExecutionResultType
        {
            invalid = 0,
            singleStepTrigger,  // singleStepOut is 1
            breakpointTrigger,  // breakpointReached is 2
            endOfExecution,     // successfull completion of program is 3
            exceptionThrown,    // an execution exception has occured is 4
            executionStopped,   // user signal to stop the active program is 5
            /// <summary>
            /// The rule values follow on in declaration order, so ruleWhenIsFalse is 6,
            /// ruleWhenIsTrue 7 and ruleThenExecuted 8.
            /// </summary>
            ruleWhenIsFalse,
            ruleWhenIsTrue,
            ruleThenExecuted
        }
        #endregion
    }
}
