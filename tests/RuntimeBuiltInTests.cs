/*
 * Runtime tests for the built-in functions: each builds a small icode program with Icode, runs it
 * and compares the printed text with the expected values. Every program begins with the Module
 * token and mostly ends with Icode.Print, which prints every checked variable as |name=value in
 * one line. The date test also runs the program in a separate process with a daylight-saving zone.
 * The last test checks the error report and exit code for a built-in called with too few
 * arguments.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Xunit;

namespace WelmeRa.Tests
{
    public class RuntimeBuiltInTests
    {
        const string Module = "80 op1='t.sil' sym=t\n";

        [Fact]
        public void ConsoleFunctionsWriteEveryArgument()
        {
            // The expected text shows that arguments are written back to back with no separator:
            // 'a', 1, the empty text and ' b' give "a1 b". The calls after it add "-c", "|d" and
            // "|e" with no visible text between them once Run trims the ends.
            Assert.Equal("a1 b-c|d|e", Icode.Run(Module + @"
                61 sym='a'
                61 sym=#1
                61 sym=''
                61 sym=' b'
                71 funcType=4 num_of_arg=4
                61 sym='-c'
                71 funcType=5 num_of_arg=1
                61 sym='|d'
                71 funcType=6 num_of_arg=1
                61 sym='|e'
                71 funcType=7 num_of_arg=1
                71 funcType=8 num_of_arg=0
                71 funcType=9 num_of_arg=0
                71 funcType=10 num_of_arg=0
                34"));
        }

        [Fact]
        public void ConversionsAndChecks()
        {
            // Traces of the expected values: 'ff' with 16 gives 255, '42.9' alone gives 42, 'z'
            // with 36 gives 35, and '12' with 3 gives 1*3+2=5. 'x1' gives NaN. A boolean built
            // from the name true, from 5 or from 'yes' reads true, and one built from 0 reads
            // false. numobj prints 12 even though an addition result is stored separately in
            // MTH$1.
            Assert.Equal("|a=255|b=42|c=3.5|d=NaN|e=7|f=true|g=false|h=number|nan=NaN|tn=number|numobj=12|bv=true|bv2=false|nn=true|bv3=true|bv4=true|p36=35|p3=5|und=undefined", Icode.Run(Module + @"
                61 sym='ff'
                61 sym=#16
                71 funcType=11 num_of_arg=2 res=a
                61 sym='42.9'
                71 funcType=11 num_of_arg=1 res=b
                61 sym='3.5'
                71 funcType=12 num_of_arg=1 res=c
                61 sym='x1'
                71 funcType=12 num_of_arg=1 res=d
                61 sym='7'
                71 funcType=134 num_of_arg=1 res=e
                61 sym='abc'
                71 funcType=132 num_of_arg=1 res=f
                61 sym=#5
                71 funcType=133 num_of_arg=1 res=g
                61 sym=a
                71 funcType=1 num_of_arg=1 res=h
                71 funcType=2 num_of_arg=0 res=nan
                71 funcType=3 num_of_arg=0 res=und
                226 sym=nan res=tn
                61 sym=#12
                223 num_of_arg=1 res=numobj
                58 op=1 op1=numobj op2=#1 res=MTH$1
                61 sym=true:23
                184 num_of_arg=1 res=bo
                71 funcType=122 num_of_arg=0 op1=bo res=bv
                61 sym=#0
                184 num_of_arg=1 res=bo2
                71 funcType=122 num_of_arg=0 op1=bo2 res=bv2
                61 sym=nan
                71 funcType=133 num_of_arg=1 res=nn
                61 sym=#5
                184 num_of_arg=1 res=bo3
                71 funcType=122 num_of_arg=0 op1=bo3 res=bv3
                61 sym='yes'
                184 num_of_arg=1 res=bo4
                71 funcType=122 num_of_arg=0 op1=bo4 res=bv4
                61 sym='z'
                61 sym=#36
                71 funcType=11 num_of_arg=2 res=p36
                61 sym='12'
                61 sym=#3
                71 funcType=11 num_of_arg=2 res=p3" + Icode.Print("a", "b", "c", "d", "e", "f", "g", "h", "nan", "tn", "numobj", "bv", "bv2", "nn", "bv3", "bv4", "p36", "p3", "und")));

            // parseFloat reads a dot as the decimal point whatever the culture
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The culture is restored in finally, so a failed assertion does not leave de-DE for
            // other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // '3.5' combined with 2 gives 7 only if the dot is read as a decimal point. A
                // de-DE culture-based parse, where the dot groups digits, would read 35 and give
                // 70.
                Assert.Equal("|pf=7", Icode.Run(Module + "61 sym='3.5'\n71 funcType=12 num_of_arg=1 res=f\n58 op=3 op1=f op2=#2 res=pf" + Icode.Print("pf")));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StringFunctions()
        {
            // The trimmed text "Hello, World" has length 12. Index 7 starts "World", and the last
            // 'o' is at 8. Searching 'O' or 'world' with the true:23 argument finds nothing, -1,
            // so that argument makes the search case-sensitive. Start positions past the end give
            // -1, false or empty text rather than errors. For sub3, -5 and -2 give empty text, and
            // slice with 7 and 50 clamps the end to give "World". A non-numeric position 'x' reads
            // the character at 0, "H". lc is computed but not printed.
            Assert.Equal("|t=Hello, World|len=12|sub1=World|sub2=Hello|substr1=Wor|substr2=|io=4|io2=-1|lio=8|up=HELLO, WORLD|low=hello, world"
                + "|ch=e|cc=101|fcc=Hi|inc=true|mt=ll,l|rep=Hello, There|cat=Hello, World!|se=7|sw=true|ew=true|sl=World|sl2=Hello|splen=2|sp1=World"
                + "|se2=-1|lio2=10|sub3=|io3=-1|inc2=false|sl3=World|ch2=H",
                Icode.Run(Module + @"
                59 op1=s op2='  Hello, World  '
                71 funcType=29 num_of_arg=0 op1=s res=t
                71 funcType=13 num_of_arg=0 op1=t res=len
                61 sym=#7
                71 funcType=14 num_of_arg=1 op1=t res=sub1
                61 sym=#0
                61 sym=#5
                71 funcType=14 num_of_arg=2 op1=t res=sub2
                61 sym=#7
                61 sym=#3
                71 funcType=15 num_of_arg=2 op1=t res=substr1
                61 sym=#50
                71 funcType=15 num_of_arg=1 op1=t res=substr2
                61 sym='o'
                71 funcType=16 num_of_arg=1 op1=t res=io
                61 sym='O'
                61 sym=true:23
                71 funcType=16 num_of_arg=2 op1=t res=io2
                61 sym='o'
                71 funcType=17 num_of_arg=1 op1=t res=lio
                71 funcType=18 num_of_arg=0 op1=t res=up
                71 funcType=19 num_of_arg=0 op1=t res=low
                61 sym=#1
                71 funcType=20 num_of_arg=1 op1=t res=ch
                61 sym=#1
                71 funcType=21 num_of_arg=1 op1=t res=cc
                61 sym=#72
                61 sym=#105
                71 funcType=22 num_of_arg=2 res=fcc
                61 sym='World'
                71 funcType=23 num_of_arg=1 op1=t res=inc
                61 sym='l+'
                71 funcType=25 num_of_arg=1 op1=t res=mt
                61 sym='World'
                61 sym='There'
                71 funcType=26 num_of_arg=2 op1=t res=rep
                61 sym='!'
                71 funcType=27 num_of_arg=1 op1=t res=cat
                61 sym='W'
                71 funcType=28 num_of_arg=1 op1=t res=se
                61 sym='Hell'
                71 funcType=30 num_of_arg=1 op1=t res=sw
                61 sym='ld'
                71 funcType=31 num_of_arg=1 op1=t res=ew
                61 sym=#-5
                71 funcType=32 num_of_arg=1 op1=t res=sl
                61 sym=#0
                61 sym=#-7
                71 funcType=32 num_of_arg=2 op1=t res=sl2
                61 sym=', '
                71 funcType=33 num_of_arg=1 op1=t res=sp
                71 funcType=111 num_of_arg=0 op1=sp res=splen
                129 tok_flags=4 op1=sp op2=#1 sym=MTH$1
                59 op1=sp1 op2=MTH$1
                61 sym='b'
                71 funcType=24 num_of_arg=1 op1='a' res=lc
                61 sym='world'
                61 sym=true:23
                71 funcType=28 num_of_arg=2 op1=t res=se2
                61 sym='ld'
                61 sym=#100
                71 funcType=17 num_of_arg=2 op1=t res=lio2
                61 sym=#-5
                61 sym=#-2
                71 funcType=14 num_of_arg=2 op1=t res=sub3
                61 sym='o'
                61 sym=#50
                71 funcType=16 num_of_arg=2 op1=t res=io3
                61 sym='o'
                61 sym=#50
                71 funcType=23 num_of_arg=2 op1=t res=inc2
                61 sym=#7
                61 sym=#50
                71 funcType=32 num_of_arg=2 op1=t res=sl3
                61 sym='x'
                71 funcType=20 num_of_arg=1 op1=t res=ch2" + Icode.Print("t", "len", "sub1", "sub2", "substr1", "substr2", "io", "io2", "lio", "up", "low", "ch", "cc", "fcc", "inc", "mt", "rep", "cat", "se", "sw", "ew", "sl", "sl2", "splen", "sp1",
                "se2", "lio2", "sub3", "io3", "inc2", "sl3", "ch2")));
        }

        [Fact]
        public void MathFunctionsAndConstants()
        {
            // 2 to the power 0.5 prints as 1.4142135623731, so numbers are shown to 15 significant
            // digits with the trailing zero dropped. Max of 1, 7, 3 is 7, min of 4, -2, 9 is -2,
            // and 3.2 and 3.8 round up to 4 and down to 3.
            Assert.Equal("|ok=random-ok|pw=1.4142135623731|mx=7|mn=-2|l2=1.44269504088896|l10=0.434294481903252|s12=0.707106781186548|s2=1.4142135623731"
                + "|ab=3.5|ce=4|fl=3|pi=3.14159265358979|e=2.71828182845905", Icode.Run(Module + @"
                71 funcType=47 num_of_arg=0 res=r
                21 op=2 op1=r op2=#0 res=REL$1 jump=0/20
                21 op=6 op1=r op2=#1 res=REL$2 jump=0/20
                59 op1=ok op2='random-ok'
                61 sym=#2
                61 sym=#0.5
                71 funcType=46 num_of_arg=2 res=pw
                61 sym=#1
                61 sym=#7
                61 sym=#3
                71 funcType=44 num_of_arg=3 res=mx
                61 sym=#4
                61 sym=#-2
                61 sym=#9
                71 funcType=45 num_of_arg=3 res=mn
                71 funcType=54 num_of_arg=0 res=l2
                71 funcType=55 num_of_arg=0 res=l10
                71 funcType=57 num_of_arg=0 res=s12
                71 funcType=58 num_of_arg=0 res=s2
                61 sym=#-3.5
                71 funcType=34 num_of_arg=1 res=ab
                61 sym=#3.2
                71 funcType=39 num_of_arg=1 res=ce
                61 sym=#3.8
                71 funcType=42 num_of_arg=1 res=fl
                71 funcType=56 num_of_arg=0 res=pi
                71 funcType=51 num_of_arg=0 res=e" + Icode.Print("ok", "pw", "mx", "mn", "l2", "l10", "s12", "s2", "ab", "ce", "fl", "pi", "e")));
        }

        [Fact]
        public void DatesAreBuiltReadAndSet()
        {
            // local and UTC parts agree in any time zone (checked by hand under Europe/Berlin too)
            Assert.Equal("|day1=31|mon1=0|day2=1|mon2=2|h2=10|mi2=20|uh=5|h3=7|utc=1577836800000|vo=86400000|y3=1970|y4=2021|m4=2|wd=5|uy=2021|m5=4|day5=1",
                Icode.Run(Module + @"
                61 sym=#2020
                61 sym=#0
                61 sym=#31
                186 num_of_arg=3 res=d1
                71 funcType=59 num_of_arg=0 op1=d1 res=day1
                71 funcType=65 num_of_arg=0 op1=d1 res=mon1
                61 sym=#2020
                61 sym=#1
                61 sym=#30
                61 sym=#10
                61 sym=#20
                186 num_of_arg=5 res=d2
                71 funcType=59 num_of_arg=0 op1=d2 res=day2
                71 funcType=65 num_of_arg=0 op1=d2 res=mon2
                71 funcType=62 num_of_arg=0 op1=d2 res=h2
                71 funcType=64 num_of_arg=0 op1=d2 res=mi2
                61 sym=#5
                71 funcType=89 num_of_arg=1 op1=d2 res=r1
                71 funcType=72 num_of_arg=0 op1=d2 res=uh
                61 sym=#7
                71 funcType=81 num_of_arg=1 op1=d2 res=r2
                71 funcType=62 num_of_arg=0 op1=d2 res=h3
                71 funcType=68 num_of_arg=0 op1=d2 res=tz
                61 sym=#2020
                61 sym=#0
                61 sym=#1
                71 funcType=105 num_of_arg=3 res=utc
                61 sym=#86400000
                186 num_of_arg=1 res=d3
                71 funcType=106 num_of_arg=0 op1=d3 res=vo
                71 funcType=61 num_of_arg=0 op1=d3 res=y3
                61 sym='2021-03-04'
                186 num_of_arg=1 res=d4
                71 funcType=61 num_of_arg=0 op1=d4 res=y4
                71 funcType=65 num_of_arg=0 op1=d4 res=m4
                61 sym='2020-01-02'
                71 funcType=78 num_of_arg=1 res=ps
                71 funcType=67 num_of_arg=0 op1=d1 res=gt
                71 funcType=60 num_of_arg=0 op1=d1 res=wd
                61 sym=#2021
                71 funcType=88 num_of_arg=1 op1=d1 res=r3
                71 funcType=71 num_of_arg=0 op1=d1 res=uy
                61 sym=#2021
                61 sym=#0
                61 sym=#31
                186 num_of_arg=3 res=d5
                61 sym=#3
                71 funcType=84 num_of_arg=1 op1=d5 res=r5
                71 funcType=65 num_of_arg=0 op1=d5 res=m5
                71 funcType=59 num_of_arg=0 op1=d5 res=day5" + Icode.Print("day1", "mon1", "day2", "mon2", "h2", "mi2", "uh", "h3", "utc", "vo", "y3", "y4", "m4", "wd", "uy", "m5", "day5")));

            // in a zone with daylight saving, run by the start in a process of its own, as the zone is read once a process
            string file = Path.GetTempFileName();
            // In America/New_York, January 16 2021 local midnight is 05:00 UTC, which is
            // 1610773200000. July 1 2021 falls under daylight time, UTC-4, giving 1625112000000.
            // Read back from that millisecond value, the local hour is 0 on day 1, while the UTC
            // constructor result does not depend on the zone.
            File.WriteAllText(file, Icode.Xml(Module + @"
                61 sym=#2021
                61 sym=#0
                61 sym=#15
                186 num_of_arg=3 res=d1
                61 sym=#16
                71 funcType=79 num_of_arg=1 op1=d1 res=set
                61 sym=#2021
                61 sym=#6
                61 sym=#1
                186 num_of_arg=3 res=d2
                71 funcType=67 num_of_arg=0 op1=d2 res=gt
                61 sym=#1625112000000
                186 num_of_arg=1 res=d3
                71 funcType=62 num_of_arg=0 op1=d3 res=h3
                71 funcType=59 num_of_arg=0 op1=d3 res=day3
                61 sym=#2020
                61 sym=#0
                61 sym=#1
                71 funcType=105 num_of_arg=3 res=utc" + Icode.Print("set", "gt", "h3", "day3", "utc")));
            // A separate process is needed because the zone is read once a process, so setting TZ
            // in this process after start-up would not take effect.
            ProcessStartInfo start = new ProcessStartInfo("mono", "WelmeRa.exe " + file) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["TZ"] = "America/New_York";
            Process process = Process.Start(start);
            // Contains is used because this output still includes the runtime's progress lines
            // that the Run helper would strip.
            Assert.Contains("|set=1610773200000|gt=1625112000000|h3=0|day3=1|utc=1577836800000", process.StandardOutput.ReadToEnd());
            process.WaitForExit();
        }

        [Fact]
        public void ArrayFunctions()
        {
            // Trace: arr starts as [5,'b',1], and adding then removing 'a' gives popped=a. Putting
            // 0 and 'z' in front makes the length 5. Taking the first item gives 0, leaving
            // z,5,b,1. It is then reversed and sorted to 1,5,b,z. Slices from 1 to 3 and from -2
            // give 5,b and b,z. Replacing one item at index 1 with X and Y removes 5. Joining with
            // sl and 9 gives a new eight-item array. Changing its item 1 to Q leaves arr
            // unchanged, as s10 shows.
            Assert.Equal("|popped=a|n1=5|shifted=0|s1=z,5,b,1|s2=1,b,5,z|s3=1-5-b-z|s4=5,b|s5=b,z|s6=5|s7=1,X,Y,b,z|s8=1,X,Y,b,z,5,b,9|li=1|ii=1|len=8|el=Q|s9=1,Q,Y,b,z,5,b,9|s10=1,X,Y,b,z",
                Icode.Run(Module + @"
                59 op1=v op2=#5
                61 sym=v
                61 sym='b'
                61 sym=#1
                183 num_of_arg=3 res=arr
                61 sym='a'
                71 funcType=113 num_of_arg=1 op1=arr
                71 funcType=112 num_of_arg=0 op1=arr res=popped
                61 sym=#0
                61 sym='z'
                71 funcType=120 num_of_arg=2 op1=arr res=n1
                71 funcType=115 num_of_arg=0 op1=arr res=shifted
                71 funcType=119 num_of_arg=0 op1=arr res=s1
                71 funcType=114 num_of_arg=0 op1=arr
                71 funcType=119 num_of_arg=0 op1=arr res=s2
                71 funcType=117 num_of_arg=0 op1=arr
                61 sym='-'
                71 funcType=109 num_of_arg=1 op1=arr res=s3
                61 sym=#1
                61 sym=#3
                71 funcType=116 num_of_arg=2 op1=arr res=sl
                71 funcType=119 num_of_arg=0 op1=sl res=s4
                61 sym=#-2
                71 funcType=116 num_of_arg=1 op1=arr res=sl2
                71 funcType=119 num_of_arg=0 op1=sl2 res=s5
                61 sym=#1
                61 sym=#1
                61 sym='X'
                61 sym='Y'
                71 funcType=118 num_of_arg=4 op1=arr res=rem
                71 funcType=119 num_of_arg=0 op1=rem res=s6
                71 funcType=119 num_of_arg=0 op1=arr res=s7
                61 sym=sl
                61 sym=#9
                71 funcType=107 num_of_arg=2 op1=arr res=cc
                71 funcType=119 num_of_arg=0 op1=cc res=s8
                61 sym='X'
                71 funcType=110 num_of_arg=1 op1=cc res=li
                61 sym='X'
                71 funcType=108 num_of_arg=1 op1=cc res=ii
                71 funcType=111 num_of_arg=0 op1=cc res=len
                129 tok_flags=4 op1=cc op2=#1 sym=MTH$1
                59 op1=MTH$1 op2='Q'
                129 tok_flags=4 op1=cc op2=#1 sym=MTH$2
                59 op1=el op2=MTH$2
                71 funcType=119 num_of_arg=0 op1=cc res=s9
                71 funcType=119 num_of_arg=0 op1=arr res=s10" + Icode.Print("popped", "n1", "shifted", "s1", "s2", "s3", "s4", "s5", "s6", "s7", "s8", "li", "ii", "len", "el", "s9", "s10")));
        }

        [Fact]
        public void AMissingArgumentIsReported()
        {
            int exitCode;
            // The built-in call is the third token and asks for a required argument with
            // num_of_arg=0.
            string output = Icode.Run(Module + "59 op1=s op2='abc'\n71 funcType=14 num_of_arg=0 op1=s res=r\n34", out exitCode);
            // An error in a built-in ends the run with exit code 1, and the report names the
            // token's line number.
            Assert.Equal(1, exitCode);
            Assert.Contains("LINE 3: an argument of the built-in function is missing", output);
        }
    }
}
