/*
 * Checks the runtime's object kinds by running icode programs through Icode.Run: JSON and CSV
 * objects, regular expressions, XML documents, database queries, host-supplied users and local
 * storage. The expected strings after Icode.Print hold one |name=value part per name, in the order
 * given. TempFile supplies files that a program opens by path, substituted for a placeholder word
 * in the program text.
 */
using System.IO;
using System.Text;
using DatabaseUtilities;
using GenericUtilities;
using Xunit;

namespace WelmeRa.Tests
{
    public class RuntimeObjectTests
    {
        const string Module = "80 op1='t.sil' sym=t\n";

        /// <summary>
        /// Writes the text with a byte order mark, which UTF8Encoding(true) emits, and returns the
        /// new temporary file's path.
        /// </summary>
        static string TempFile(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text, new UTF8Encoding(true));
            return file;
        }

        /// <summary>
        /// Traced: b reads x"y, and setting a to 5 keeps its place while the added z comes last in
        /// st. The path 'c.d' reaches the nested array 1,2 in one step, as 'd' does on c. In the
        /// for-in, the CSV object's city follows the current row, giving 0Oslo1Rome, while the
        /// trailing line break in the second CSV text adds no row. The line break and tab stored in
        /// o3 are written back as \n and \t.
        /// </summary>
        [Fact]
        public void JsonAndCsvObjects()
        {
            string json = TempFile("{\"name\":\"Zo\u00eb\",\"tags\":[\"a\",\"b\"]}");
            Assert.Equal("|b=x\"y|st={\"a\":5,\"b\":\"x\\\"y\",\"c\":{\"d\":[1,2]},\"z\":\"new\"}|sr=1,2|st2={\"p\":[{\"q\":1}],\"r\":true}|fname=Zo\u00eb|city=Oslo|sa=5|sd=1,2|rows=0Oslo1Rome|rows2=0Oslo|st3={\"a\":\"l1\\nl2\\tt\"}",
                Icode.Run((Module + @"
                61 sym='{""a"":1,""b"":""x\""y"",""c"":{""d"":[1,2]}}'
                16 num_of_arg=1 back_ref=0 res=o
                129 tok_flags=4 op1=o op2='b' sym=MTH$1
                59 op1=b op2=MTH$1
                129 tok_flags=4 op1=o op2='a' sym=MTH$2
                59 op1=MTH$2 op2=#5
                129 tok_flags=4 op1=o op2='z' sym=MTH$3
                59 op1=MTH$3 op2='new'
                61 sym=o
                71 funcType=170 num_of_arg=1 res=st
                61 sym='c.d'
                71 funcType=150 num_of_arg=1 op1=o res=sr
                61 sym='{""p"":[{""q"":1}],""r"":true}'
                71 funcType=169 num_of_arg=1 res=parsed
                61 sym=parsed
                71 funcType=170 num_of_arg=1 res=st2
                61 sym='JSONFILE'
                61 sym='jsonfile'
                16 num_of_arg=2 back_ref=0 res=f
                129 tok_flags=4 op1=f op2='name' sym=MTH$4
                59 op1=fname op2=MTH$4
                61 sym='id,city\n1,Oslo\n2,Rome'
                61 sym='csv'
                16 num_of_arg=2 back_ref=0 res=csv
                129 tok_flags=4 op1=csv op2='city' sym=MTH$5
                59 op1=city op2=MTH$5
                61 sym='a'
                71 funcType=150 num_of_arg=1 op1=o res=sa
                129 tok_flags=4 op1=o op2='c' sym=MTH$6
                59 op1=c op2=MTH$6
                61 sym='d'
                71 funcType=150 num_of_arg=1 op1=c res=sd
                59 op1=rows op2=''
                6 sym=csv
                48 op1=i sym=csv jump=0/38
                65 jump=43/0
                129 tok_flags=4 op1=csv op2='city' sym=MTH$7
                58 op=1 op1=rows op2=i res=MTH$8
                58 op=1 op1=MTH$8 op2=MTH$7 res=MTH$9
                59 op1=rows op2=MTH$9
                65 jump=36/0
                61 sym='id,city\n1,Oslo\n'
                61 sym='csv'
                16 num_of_arg=2 back_ref=0 res=csv2
                59 op1=rows2 op2=''
                6 sym=csv2
                48 op1=i sym=csv2 jump=0/50
                65 jump=55/0
                129 tok_flags=4 op1=csv2 op2='city' sym=MTH$10
                58 op=1 op1=rows2 op2=i res=MTH$11
                58 op=1 op1=MTH$11 op2=MTH$10 res=MTH$12
                59 op1=rows2 op2=MTH$12
                65 jump=48/0
                61 sym='{""a"":""x""}'
                16 num_of_arg=1 back_ref=0 res=o3
                129 tok_flags=4 op1=o3 op2='a' sym=MTH$14
                59 op1=MTH$14 op2='l1\nl2	t'
                61 sym=o3
                71 funcType=170 num_of_arg=1 res=st3").Replace("JSONFILE", json) + Icode.Print("b", "st", "sr", "st2", "fname", "city", "sa", "sd", "rows", "rows2", "st3")));
        }

        /// <summary>
        /// Traced on 'a 10-20 b 3-4' with flag g: ex holds the first match and its two groups, and
        /// se is 2, where 10-20 begins. rp swaps each pair through $2:$1, mt lists both whole
        /// matches, and a text with no match gives an empty none.
        /// </summary>
        [Fact]
        public void RegularExpressions()
        {
            Assert.Equal(@"|tst=true|ex=10-20,10,20|src=(\d+)-(\d+)|fl=g|se=2|rp=a 20:10 b 4:3|mt=10-20,3-4|none=", Icode.Run(Module + @"
                61 sym='(\d+)-(\d+)'
                61 sym='g'
                261 num_of_arg=2 res=re
                61 sym='a 10-20 b 3-4'
                71 funcType=162 num_of_arg=1 op1=re res=tst
                61 sym='a 10-20 b 3-4'
                71 funcType=167 num_of_arg=1 op1=re res=ex
                71 funcType=163 num_of_arg=0 op1=re res=src
                71 funcType=166 num_of_arg=0 op1=re res=fl
                61 sym='a 10-20 b 3-4'
                71 funcType=150 num_of_arg=1 op1=re res=se
                61 sym='a 10-20 b 3-4'
                61 sym='$2:$1'
                71 funcType=151 num_of_arg=2 op1=re res=rp
                61 sym='a 10-20 b 3-4'
                71 funcType=152 num_of_arg=1 op1=re res=mt
                61 sym='nothing'
                71 funcType=152 num_of_arg=1 op1=re res=none" + Icode.Print("tst", "ex", "src", "fl", "se", "rp", "mt", "none")));
        }

        /// <summary>
        /// Traced: the file document selects the item with id 2, and a node list's text joins its
        /// items as one,two. Looking up b by name finds all three b elements, including the one
        /// inside c, while b selected under the c node finds only z. A path matching nothing is not
        /// an error until its text is asked for.
        /// </summary>
        [Fact]
        public void XmlDocumentsAndNodes()
        {
            string xml = TempFile("<root><item id=\"1\">one</item><item id=\"2\">two</item></root>");
            string program = (Module + @"
                219 num_of_arg=0 res=doc
                61 sym='XMLFILE'
                71 funcType=125 num_of_arg=1 op1=doc res=ok1
                61 sym='//item[@id=2]'
                71 funcType=127 num_of_arg=1 op1=doc res=node
                71 funcType=129 num_of_arg=0 op1=node res=t1
                61 sym='//item'
                71 funcType=128 num_of_arg=1 op1=doc res=nodes
                71 funcType=129 num_of_arg=0 op1=nodes res=t2
                219 num_of_arg=0 res=parser
                61 sym='<a><b>x</b><b>y</b><c><b>z</b></c></a>'
                71 funcType=123 num_of_arg=1 op1=parser res=doc2
                61 sym='b'
                71 funcType=124 num_of_arg=1 op1=doc2 res=bs
                71 funcType=129 num_of_arg=0 op1=bs res=t3
                61 sym='/a/c'
                71 funcType=127 num_of_arg=1 op1=doc2 res=cnode
                61 sym='b'
                71 funcType=127 num_of_arg=1 op1=cnode res=bnode
                71 funcType=129 num_of_arg=0 op1=bnode res=t4
                219 num_of_arg=0 res=doc3
                61 sym='<x>text</x>'
                71 funcType=126 num_of_arg=1 op1=doc3 res=ok3
                71 funcType=129 num_of_arg=0 op1=doc3 res=t5
                61 sym='//missing'
                71 funcType=127 num_of_arg=1 op1=doc res=miss").Replace("XMLFILE", xml);
            Assert.Equal("|ok1=true|t1=two|t2=one,two|t3=x,y,z|t4=z|ok3=true|t5=text", Icode.Run(program + Icode.Print("ok1", "t1", "t2", "t3", "t4", "ok3", "t5")));
            int exitCode;
            // Asking for the text of the empty selection ends the run with exit code 1.
            Assert.Contains("reference to XML object is missing", Icode.Run(program + "\n71 funcType=129 num_of_arg=0 op1=miss res=t6\n34", out exitCode));
            Assert.Equal(1, exitCode);
        }

        /// <summary>
        /// Needs a reachable PostgreSQL database, since 42P01 and the relation message are
        /// PostgreSQL's undefined-table error. The table is dropped first so reruns start fresh,
        /// and //row[2]/name is two because rows are ordered by id. The query on nosuch fails and
        /// is caught into e.
        /// </summary>
        [Fact]
        public void DatabaseQueriesAndErrorsFromTheConfigFile()
        {
            Assert.Equal("|ok2=true|name=two|e=Database Error # -2147467259: 42P01: relation \"nosuch\" does not exist", Icode.Run(Module + @"
                221 num_of_arg=0 res=db
                61 sym='drop table if exists b11'
                71 funcType=131 num_of_arg=1 op1=db res=ok0
                61 sym='create table b11 (id int, name varchar(10))'
                71 funcType=131 num_of_arg=1 op1=db res=ok1
                61 sym='insert into b11 values (1, ''one''), (2, ''two'')'
                71 funcType=131 num_of_arg=1 op1=db res=ok2
                61 sym='select * from b11 order by id'
                71 funcType=130 num_of_arg=1 op1=db res=x
                61 sym='//row[2]/name'
                71 funcType=127 num_of_arg=1 op1=x res=n
                71 funcType=129 num_of_arg=0 op1=n res=name
                202 jump=17/0
                61 sym='select * from nosuch'
                71 funcType=130 num_of_arg=1 op1=db res=bad
                200 sym=e" + Icode.Print("ok2", "name", "e")));
        }

        [Fact]
        public void UserObjectsComeFromTheHost()
        {
            // The handler gets the requested name as its second argument, null when the program
            // gives none, and returns a profile with two roles and one right.
            System.Action<SilRuntime> host = rt => rt.GetUserEvent = (request, name) =>
            {
                UserProfile user = new UserProfile("7", (string)name ?? "current");
                user.AddRole(new RoleProfile("1", "admin"));
                user.AddRole(new RoleProfile("2", "clerk"));
                user.AddRight(new RightProfile("3", "read"));
                return user;
            };
            // me is fetched without a name, so its name is current; bob is fetched by name.
            Assert.Equal("|n0=current|n1=bob|roles=admin,clerk|rights=read", Icode.Run(Module + @"
                234 num_of_arg=0 res=me
                71 funcType=145 num_of_arg=0 op1=me res=n0
                61 sym='bob'
                234 num_of_arg=1 res=bob
                71 funcType=145 num_of_arg=0 op1=bob res=n1
                71 funcType=146 num_of_arg=0 op1=bob res=roles
                71 funcType=147 num_of_arg=0 op1=bob res=rights" + Icode.Print("n0", "n1", "roles", "rights"), host));
            // With no host handler, the user's name is the account name running the test.
            Assert.Equal(System.Environment.UserName, Icode.Run(Module + "234 num_of_arg=0 res=me\n71 funcType=145 num_of_arg=0 op1=me res=n\n61 sym=n\n71 funcType=4 num_of_arg=1\n34"));
        }

        /// <summary>
        /// Traced: k1 keeps v1 and k2 keeps 2, though v and n change afterwards, so cnt is 2.
        /// Removing k1 leaves one item, and reading k1 then gives an empty gone. k3, stored from
        /// nov, which was never set, shows as null in its, and removing k3 brings the count back to
        /// 1.
        /// </summary>
        [Fact]
        public void LocalStorageKeepsItems()
        {
            // items keep the values set, not the variables
            // an item set from a variable with no value is listed as null and can be removed
            Assert.Equal("|g1=v1|cnt=2|k2=2|cnt2=1|gone=|its={\"k2\":2,\"k3\":null}|cnt3=1", Icode.Run(Module + @"
                59 op1=v op2='v1'
                61 sym='k1'
                61 sym=v
                71 funcType=156 num_of_arg=2
                59 op1=v op2='changed'
                59 op1=n op2=#2
                61 sym='k2'
                61 sym=n
                71 funcType=156 num_of_arg=2
                58 op=1 op1=n op2=#1 res=MTH$2
                59 op1=n op2=MTH$2
                61 sym='k1'
                71 funcType=157 num_of_arg=1 res=g1
                71 funcType=148 num_of_arg=0 res=cnt
                71 funcType=149 num_of_arg=0 res=items
                129 tok_flags=4 op1=items op2='k2' sym=MTH$1
                59 op1=k2 op2=MTH$1
                61 sym='k1'
                71 funcType=158 num_of_arg=1
                71 funcType=159 num_of_arg=0 res=cnt2
                61 sym='k1'
                71 funcType=157 num_of_arg=1 res=gone
                61 sym='k3'
                61 sym=nov
                71 funcType=156 num_of_arg=2
                71 funcType=149 num_of_arg=0 res=items2
                61 sym=items2
                71 funcType=170 num_of_arg=1 res=its
                61 sym='k3'
                71 funcType=158 num_of_arg=1
                71 funcType=148 num_of_arg=0 res=cnt3" + Icode.Print("g1", "cnt", "k2", "cnt2", "gone", "its", "cnt3")));
        }
    }
}
