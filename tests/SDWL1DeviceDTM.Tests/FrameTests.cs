using System.IO;
using System.Linq;
using System.Xml.Linq;
using FdtFrame;
using Xunit;

namespace SDWL1DeviceDTM.Tests
{
    /// <summary>
    /// One test per DTM job, each driving the DTM through the frame stand-in as the program does.
    /// </summary>
    public class FrameTests
    {
        internal static string Run(params string[] args)
        {
            int exitCode;
            return Run(out exitCode, args);
        }

        internal static string Run(out int exitCode, params string[] args)
        {
            var output = new StringWriter();
            exitCode = new FrameApplication(output).Run(args);
            return output.ToString();
        }

        [Fact]
        public void StartGivesTheFunctionListOfTheLoadedDeviceModel()
        {
            int exitCode;
            XElement functions = XElement.Parse(Run(out exitCode, "functions"));
            Assert.Equal(0, exitCode);
            var ids = functions.Descendants().Where(E => E.Attribute("functionId") != null)
                .ToLookup(E => (int)E.Attribute("functionId"), E => E);
            Assert.Equal("About", (string)ids[1230].Single().Attribute("name"));
            var online = functions.Descendants("StandardFunctions").Single(E => (string)E.Attribute("operationMode") == "online");
            Assert.Equal(new[] { 1231, 100, 101, 102, 103, 104, 105, 106 }, online.Elements("Function").Select(E => (int)E.Attribute("functionId")));
            Assert.All(online.Elements("Function").Skip(1), E => Assert.Equal("true", (string)E.Element("Status").Attribute("hidden")));
            var offline = functions.Descendants("StandardFunctions").Single(E => (string)E.Attribute("operationMode") == "offline");
            Assert.Equal(new[] { 1232, 107 }, offline.Elements("Function").Select(E => (int)E.Attribute("functionId")));
        }

        [Fact]
        public void UnknownCommandPrintsTheUsage()
        {
            int exitCode;
            Assert.StartsWith("usage:", Run(out exitCode, "fly"));
            Assert.NotEqual(0, exitCode);
        }
    }
}
