/*
 * Runs small icode programs through Icode.Run and compares their printed text with what the
 * language should produce: loops, switch, functions, exceptions, error messages, rules, and values
 * the host places in the runtime. Every program starts with the same Module line. The host
 * callbacks given to Icode.Run set symbols and event handlers on the runtime, and can keep the
 * runtime so the test can read its result afterwards.
 */
using Xunit;

namespace WelmeRa.Tests
{
    /// <summary>
    /// The two right names are what CheckAccessRightsEvent compares for Person objects: denying
    /// change_person later refuses the script's write to Name, while reading Name still works.
    /// </summary>
    [ObjectAccessRights("read_person", "change_person")]
    [System.Serializable]
    public class Person
    {
        public string Name { get; set; }
    }

    public class RuntimeLanguageTests
    {
        const string Module = "80 op1='t.sil' sym=t\n";

        /// <summary>
        /// Expected text traced: the counting loop appends 0, skips 1, appends 2 and stops at 3,
        /// giving 02. Neither 'wrong' assignment runs, because u has no value and s has one. The
        /// array loop appends the indices 0 and 1, not 10 and 20, and the object loop appends the
        /// keys a and b.
        /// </summary>
        [Fact]
        public void ConditionsLoopsBreakContinueAndForIn()
        {
            // for (i = 0; i < 5; i++) { if (i == 1) continue; if (i == 3) break; s += i; }
            // if (u == null) ...; if (!(s == null)) ...; arr = [10, 20]; for (k in arr) s += k; o = {a:1,b:2}; for (k in o) s += k;
            Assert.Equal("0201ab", Icode.Run(Module + @"
                59 op1=s op2=''
                59 op1=i op2=#0
                21 op=6 op1=i op2=#5 res=REL$1 jump=0/13
                21 op=4 op1=i op2=#1 res=REL$2 jump=7/0
                133 jump=11/0
                21 op=4 op1=i op2=#3 res=REL$3 jump=9/0
                132 jump=13/0
                58 op=1 op1=s op2=i res=MTH$1
                59 op1=s op2=MTH$1
                22 sym=i
                65 jump=4/0
                238 op=1 op1=u res=REL$4 jump=15/0
                59 op1=s op2='wrong'
                238 op=1 op1=s res=REL$5 tok_flags=33554432 jump=17/0
                59 op1=s op2='wrong2'
                61 sym=#10
                61 sym=#20
                183 num_of_arg=2 res=arr
                6 sym=arr
                48 op1=k sym=arr jump=0/23
                65 jump=26/0
                58 op=1 op1=s op2=k res=MTH$2
                59 op1=s op2=MTH$2
                65 jump=21/0
                61 sym='{""a"":1,""b"":2}'
                16 num_of_arg=1 back_ref=0 res=o
                6 sym=o
                48 op1=k sym=o jump=0/31
                65 jump=34/0
                58 op=1 op1=s op2=k res=MTH$3
                59 op1=s op2=MTH$3
                65 jump=29/0
                61 sym=s
                71 funcType=4 num_of_arg=1
                34 sym=s"));
        }

        /// <summary>
        /// After the first pass x is 2, not 5, so x becomes 5 and the switch runs again; by the
        /// next check x is 5 and the loop ends, so the output has one two and two -default parts.
        /// </summary>
        [Fact]
        public void SwitchTakesTheMatchingCaseFallsThroughAndDefaults()
        {
            // x = 2: case 2 falls through to default; then x = 5: only default
            Assert.Equal("two-default-default", Icode.Run(Module + @"
                59 op1=x op2=#2
                59 op1=s op2=''
                236
                61 sym=x
                206 back_ref=4 jump=16/0
                204 sym=#1 back_ref=4
                59 op1=s op2='one'
                132 jump=16/0
                204 sym=#2 back_ref=4
                58 op=1 op1=s op2='two' res=MTH$1
                59 op1=s op2=MTH$1
                205 back_ref=4
                58 op=1 op1=s op2='-default' res=MTH$2
                59 op1=s op2=MTH$2
                237 back_ref=4
                21 op=1 op1=x op2=#5 res=REL$1 jump=20/0
                59 op1=x op2=#5
                65 jump=4/0
                61 sym=s
                71 funcType=4 num_of_arg=1
                34 sym=s"));
        }

        /// <summary>
        /// Traced: fact(5) is 120, which works because one is set to 1 before the first call,
        /// though after fact's body. x stays 1 after addg assigns to its parameter, y is 1 + 10 =
        /// 11 and z is 5 + 10 = 15. noret returns nothing, so tw, taken from w, prints as
        /// undefined.
        /// </summary>
        [Fact]
        public void FunctionsRecurseReadGlobalsAndKeepTheCallersArguments()
        {
            // fact(n) recursive, reads the global one set after it; addg(a) { a = a + g; return a; } called with x and with 5; noret() { return; }
            Assert.Equal("120 1 11 15 undefined", Icode.Run(Module + @"
                59 op1=g op2=#10
                65 jump=14/0
                70 num_of_arg=1 sym=fact@32768
                214 sym=n
                21 op=3 op1=n op2=one res=REL$1 jump=0/8
                34 sym=#1
                58 op=2 op1=n op2=#1 res=MTH$1
                61 sym=MTH$1
                5 num_of_arg=1 sym=fact@32768 res=MTH$2
                58 op=3 op1=n op2=MTH$2 res=MTH$3
                34 sym=MTH$3
                15
                65 jump=21/0
                70 num_of_arg=1 sym=addg@32768
                214 sym=a
                58 op=1 op1=a op2=g res=MTH$4
                59 op1=a op2=MTH$4
                34 sym=a
                15
                65 jump=25/0
                70 num_of_arg=0 sym=noret@32768
                34
                15
                59 op1=one op2=#1
                61 sym=#5
                5 num_of_arg=1 sym=fact@32768 res=f
                59 op1=x op2=#1
                61 sym=x
                5 num_of_arg=1 sym=addg@32768 res=y
                61 sym=#5
                5 num_of_arg=1 sym=addg@32768 res=z
                5 num_of_arg=0 sym=noret@32768
                5 num_of_arg=0 sym=noret@32768 res=w
                226 sym=w res=tw
                61 sym=f
                61 sym=' '
                61 sym=x
                61 sym=' '
                61 sym=y
                61 sym=' '
                61 sym=z
                61 sym=' '
                61 sym=tw
                71 funcType=4 num_of_arg=9
                34 sym=f"));
        }

        /// <summary>
        /// Traced: 'in f' is caught inside f and printed after 'f caught;'. The Error built from
        /// 'boom' leaves f and reaches e2, printing as Error: boom, so 'not reached' never prints.
        /// The failure of parseInt with radix 99 inside .NET is caught as e3 like a script throw,
        /// and then the finally part prints.
        /// </summary>
        [Fact]
        public void ExceptionsAreCaughtInFunctionsAgainAndFromDotNet()
        {
            // f() { try { throw 'in f' } catch (e) { log } throw new Error('boom') }; try { f() } catch (e2) { log }
            // try { parseInt('12', 99) } catch (e3) { log } finally { log }
            Assert.Equal("f caught;in fError: boom;net caught;finally", Icode.Run(Module + @"
                65 jump=15/0
                70 num_of_arg=0 sym=f@32768
                202 jump=7/0
                199 sym='in f'
                174 jump=11/0
                200 sym=e
                61 sym='f caught;'
                61 sym=e
                71 funcType=4 num_of_arg=2
                61 sym='boom'
                193 num_of_arg=1 res=err
                199 sym=err
                15
                202 jump=19/0
                5 num_of_arg=0 sym=f@32768 res=r
                61 sym='not reached'
                174 jump=22/0
                200 sym=e2
                61 sym=e2
                71 funcType=4 num_of_arg=1
                202 jump=27/0
                61 sym='12'
                61 sym=#99
                71 funcType=11 num_of_arg=2 res=p
                174 jump=33/0
                200 sym=e3
                61 sym=';net caught'
                71 funcType=4 num_of_arg=1
                201
                61 sym=';finally'
                71 funcType=4 num_of_arg=1
                34 sym=r"));
        }

        [Fact]
        public void MistakesAreReportedWithTheRuntimesErrorText()
        {
            int exitCode;
            // An uncaught throw ends the run with exit code 1 and a message quoting the thrown
            // value.
            string uncaught = Icode.Run(Module + "199 sym='oops'\n34", out exitCode);
            Assert.Equal(1, exitCode);
            Assert.Contains("LINE 2: exception 'oops' has been thrown", uncaught);
            // The message names the undefined function without its @ suffix.
            string unknown = Icode.Run(Module + "5 num_of_arg=0 sym=nosuch@32768\n34", out exitCode);
            Assert.Equal(1, exitCode);
            Assert.Contains("LINE 2: function [nosuch] is undefined within the current scope", unknown);
        }

        /// <summary>
        /// With x = 3 the rule's when-part holds for LIMIT 1, so the then-part prints and both
        /// trigger events fire in order; with LIMIT 5 the result reports the when-part as false.
        /// </summary>
        [Fact]
        public void RulesReportTrueAndFalse()
        {
            string rule = Module + "59 op1=x op2=#3\n231 sym=r\n230\n21 op=5 op1=x op2=#LIMIT res=REL$1 jump=0/-1\n43\n61 sym='then ran'\n71 funcType=4 num_of_arg=1\n34";
            SilRuntime runtime = null;
            string events = string.Empty;
            // The host keeps the runtime so Result can be read after Run returns; runtime then
            // refers to the runtime the latest Run passed in, and events is not reset between
            // runs.
            System.Action<SilRuntime> host = rt => { runtime = rt; rt.RuleExecutionEvent = (what, r) => { events += what + ";"; return null; }; };
            Assert.Equal("then ran", Icode.Run(rule.Replace("LIMIT", "1"), host));
            Assert.True(runtime.Result.RuleResult);
            Assert.Equal(SilResult.ExecutionResultType.ruleThenExecuted, runtime.Result.ResultType);
            // Checked before the second run, which would add to events.
            Assert.Equal("when_triggered;then_triggered;", events);
            Icode.Run(rule.Replace("LIMIT", "5"), host);
            Assert.False(runtime.Result.RuleResult);
            Assert.Equal(SilResult.ExecutionResultType.ruleWhenIsFalse, runtime.Result.ResultType);
        }

        /// <summary>
        /// Traced: ${who} gives host, and person's Name gives Ann, so s is host!Ann. Writing Bob
        /// goes through to the .NET object. s reads as string, and d reads as undefined after the
        /// token on it. In the last run the byte 6 keeps its value, 6 divided by the byte 0 gives
        /// NaN, and '2.5' compares below 6, so lt becomes yes.
        /// </summary>
        [Fact]
        public void HostValuesAndObjectsAreReadChangedAndGuarded()
        {
            Person person = new Person { Name = "Ann" };
            string denied = null;
            System.Action<SilRuntime> host = rt =>
            {
                rt.SetSymbol("who", "host");
                rt.SetSymbol("gone", "x");
                rt.ClearSymbol("gone");
                rt.SetSymbol("person", person);
                // Every right passes except the one equal to denied; while denied is null, that is
                // every non-null right.
                rt.CheckAccessRightsEvent = (rights, right) => (string)right != denied;
            };
            string program = Module + @"
                58 op=1 op1=${who} op2='!' res=MTH$1
                59 op1=s op2=MTH$1
                129 tok_flags=4 op1=${person} op2='Name' sym=MTH$2
                58 op=1 op1=s op2=MTH$2 res=MTH$3
                59 op1=s op2=MTH$3
                129 tok_flags=4 op1=${person} op2='Name' sym=MTH$4
                59 op1=MTH$4 op2='Bob'
                226 sym=s res=t1
                59 op1=d op2=#1
                10 sym=d
                226 sym=d res=t2
                61 sym=s
                61 sym=' '
                61 sym=t1
                61 sym=' '
                61 sym=t2
                71 funcType=4 num_of_arg=5
                34 sym=s";
            Assert.Equal("host!Ann string undefined", Icode.Run(program, host));
            Assert.Equal("Bob", person.Name);
            // Only the change right is denied, so the run fails at the write; resetting Name first
            // shows that the refused write left Ann in place.
            denied = "change_person";
            person.Name = "Ann";
            int exitCode;
            Assert.Contains("user does not have 'change' rights to class [Person]", Icode.Run(program, out exitCode, host));
            Assert.Equal("Ann", person.Name);

            // byte values keep their value, divide by zero to NaN and compare with a decimal text; a dotted call to a host object is the host's
            Assert.Equal("|b=6|q=NaN|lt=yes", Icode.Run(Module + @"
                58 op=4 op1=${b} op2=${z} res=q
                59 op1=lt op2='no'
                21 op=6 op1='2.5' op2=${b} res=REL$1 jump=0/6
                59 op1=lt op2='yes'
                5 num_of_arg=0 sym=person.Greet@262144
                59 op1=b op2=${b}" + Icode.Print("b", "q", "lt"), rt => { rt.SetSymbol("b", (byte)6); rt.SetSymbol("z", (byte)0); rt.SetSymbol("person", person); }));
        }
    }
}
