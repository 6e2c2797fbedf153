/*
 * Runs the parameters, item and print commands of FrameApplication in-process through
 * FrameTests.Run, using temporary project files and device files patched from the seed. The
 * parameters tests first read the project's parameter document. They edit a copy with LINQ to XML,
 * save it, and pass the file back to the same command. A last read then shows whether the tag and
 * the data set took the change or stayed as they were. The item tests list, write and read item
 * ids, including an id outside the list. The print tests parse the returned document and check the
 * display text of its variables.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SDWL1DeviceDTM.Tests
{
    /// <summary>
    /// Jobs 12-14: FDT parameters, single device/instance data access and documentation, through the frame stand-in.
    /// </summary>
    public class DocumentationJobTests
    {
        /// <summary>
        /// Fails the test on a nonzero exit code, then parses the whole output as one element, so
        /// any text printed beside the XML makes Parse throw.
        /// </summary>
        private static XElement RunXml(params string[] args)
        {
            int exitCode;
            string output = FrameTests.Run(out exitCode, args);
            Assert.Equal(0, exitCode);
            return XElement.Parse(output);
        }

        /// <summary>
        /// Searches every DocumentVariable below the document, whatever group it sits in; Single
        /// throws when the name is missing or appears twice, so a page listing one variable in two
        /// groups fails here.
        /// </summary>
        private static string Display(XElement document, string name)
        {
            return (string)document.Descendants("DocumentVariable").Single(E => (string)E.Attribute("name") == name).Attribute("display");
        }

        [Fact]
        public void ParametersSetFromAnEditedCopyChangeTagAndDataSet()
        {
            // The offline write of 21 gives alarm1_point a data set value before the read, so 33.5
            // in the final read can only come from the edited copy.
            string project = FrameTests.TempFile("project.xml");
            FrameTests.Run("--project", project, "write", "--offline", "alarm1_point=21");
            XElement parameters = RunXml("--project", project, "parameters");
            // The document must hold exactly one DtmDevice; the tag set on it is the one the last
            // read expects back.
            parameters.Descendants("DtmDevice").Single().SetAttributeValue("tag", "GAS-7");
            parameters.Descendants("DtmVariable").Single(E => (string)E.Attribute("name") == "alarm1_point")
                .Descendants("NumberData").Single().SetAttributeValue("number", "33.5");
            // The copy gets a folder of its own; naming a file after "parameters" makes the
            // command apply it instead of printing the document.
            string copy = FrameTests.TempFile("parameters.xml");
            parameters.Save(copy);

            Assert.Contains("parameters: done", FrameTests.Run("--project", project, "parameters", copy));

            // Each Run builds a new FrameApplication, so the changed values must have been saved
            // into the project file.
            XElement changed = RunXml("--project", project, "parameters");
            Assert.Equal("GAS-7", (string)changed.Descendants("DtmDevice").Single().Attribute("tag"));
            Assert.Equal("33.5", (string)changed.Descendants("DtmVariable").Single(E => (string)E.Attribute("name") == "alarm1_point")
                .Descendants("NumberData").Single().Attribute("number"));
        }

        [Fact]
        public void ParametersWithoutTagAreRefused()
        {
            string project = FrameTests.TempFile("project.xml");
            string file = FrameTests.TempFile("parameters.xml");
            XElement parameters = RunXml("--project", project, "parameters");
            // Setting the value to null removes the tag attribute from DtmDevice altogether.
            parameters.Descendants("DtmDevice").Single().SetAttributeValue("tag", null);
            parameters.Save(file);

            int exitCode;
            Assert.Contains("parameters: failed", FrameTests.Run(out exitCode, "--project", project, "parameters", file));
            // The exit code is checked as well as the text, so a failure that still exited with 0
            // fails the test.
            Assert.NotEqual(0, exitCode);
        }

        /// <summary>
        /// A variable the data set does not know, or a value that does not fit its type, fails the set
        /// and leaves the data set as it was.
        /// </summary>
        [Theory]
        [InlineData("name", "nosuch")]
        [InlineData("number", "abc")]
        public void ParametersTheDeviceModelCannotApplyAreRefused(string attribute, string value)
        {
            string project = FrameTests.TempFile("project.xml");
            FrameTests.Run("--project", project, "write", "--offline", "alarm1_point=21");
            XElement parameters = RunXml("--project", project, "parameters");
            // The tag is valid here, so the refusal can only come from the changed variable.
            parameters.Descendants("DtmDevice").Single().SetAttributeValue("tag", "GAS-7");
            // The next line picks the element by case: "name" renames the variable itself to one
            // the data set lacks, while "number" puts text that is not a number into its
            // NumberData.
            XElement variable = parameters.Descendants("DtmVariable").Single(E => (string)E.Attribute("name") == "alarm1_point");
            (attribute == "name" ? variable : variable.Descendants("NumberData").Single()).SetAttributeValue(attribute, value);
            string file = FrameTests.TempFile("parameters.xml");
            parameters.Save(file);

            int exitCode;
            Assert.Contains("parameters: failed", FrameTests.Run(out exitCode, "--project", project, "parameters", file));
            Assert.NotEqual(0, exitCode);
            // Still 21 after the failed set shows that no part of the edited document reached the
            // data set, not even the valid tag.
            Assert.Contains("alarm1_point = 21 (Good)", FrameTests.Run("--project", project, "read", "--offline", "alarm1_point"));
        }

        [Fact]
        public void ItemsAreListedWrittenAndReadFromTheDevice()
        {
            XElement items = RunXml("items");
            // The ids must be exactly 0 to 14, in that order; id 3 is the alarm1_point used by the
            // write and read below.
            Assert.Equal(Enumerable.Range(0, 15).Select(I => I.ToString()), items.Elements("DtmItemInfo").Select(E => (string)E.Attribute("id")));
            Assert.Equal("alarm1_point", (string)items.Elements("DtmItemInfo").Single(E => (string)E.Attribute("id") == "3").Attribute("name"));

            string device = FrameTests.DeviceFile();
            // Each argument is "id=value"; the ItemError must report validValue for the accepted
            // write.
            XElement written = RunXml("--device", device, "item-write", "3=30.5");
            Assert.Equal("validValue", (string)written.Descendants("ItemError").Single().Attribute("itemErrorDescription"));

            // This is a separate run on the same device file, so reading 30.5 for item 3 shows the
            // write reached the device memory.
            XElement read = RunXml("--device", device, "item-read", "0", "3");
            var numbers = read.Elements("DtmItem").ToDictionary(E => (string)E.Attribute("id"), E => (string)E.Descendants("NumberData").Single().Attribute("number"));
            Assert.Equal("0", numbers["0"]);
            Assert.Equal("30.5", numbers["3"]);
        }

        [Fact]
        public void WritingAnItemOutsideTheExportMapGivesABadItem()
        {
            // Runs without --device, yet RunXml still demands exit code 0: the unknown id is
            // answered as a bad item, not as a failed command.
            XElement written = RunXml("item-write", "99=1");
            XElement item = written.Elements("DtmItem").Single();
            Assert.Equal("bad_DataNotAvailable", (string)item.Element("ItemStatus").Attribute("qualityBits"));
            Assert.Equal("itemDoesntExist", (string)item.Element("ItemError").Attribute("itemErrorDescription"));
        }

        /// <summary>
        /// The unknown id is the last selection: the job answers it as not found and completes; the
        /// read runs on a task so that a job that never completes fails the test instead of hanging it.
        /// </summary>
        [Fact]
        public void ReadingAnItemOutsideTheExportMapGivesABadItemBesideTheOthers()
        {
            // Wait(60000) returns false if the job never completes, and the assert then fails; the
            // task itself is not stopped. After a successful Wait, Result returns at once.
            var read = System.Threading.Tasks.Task.Run(() => RunXml("--device", FrameTests.DeviceFile(), "item-read", "3", "99"));
            Assert.True(read.Wait(60000));
            XElement item = read.Result.Elements("DtmItem").Single(E => (string)E.Attribute("id") == "99");
            Assert.Equal("bad_DataNotAvailable", (string)item.Element("ItemStatus").Attribute("qualityBits"));
            Assert.Equal("itemDoesntExist", (string)item.Element("ItemError").Attribute("itemErrorDescription"));
            XElement known = read.Result.Elements("DtmItem").Single(E => (string)E.Attribute("id") == "3");
            // 25 is the seed's alarm1_point, so the known id keeps its device value beside the bad
            // one.
            Assert.Equal("25", (string)known.Descendants("NumberData").Single().Attribute("number"));
        }

        [Fact]
        public void PrintShowsThePageWithValuesFromTheDevice()
        {
            // Attribute 5/4 is patched to 000000C8, and page 106 is expected to show it as 200
            // under "reset energy left".
            XElement document = RunXml("--device", FrameTests.DeviceFile("5/4=000000C8"), "print", "106");
            Assert.Equal("SDWL-1 Maintenance", (string)document.Attribute("name"));
            Assert.Equal("Maintenance", (string)document.Element("DocumentVariables").Attribute("name"));
            Assert.Equal("200", Display(document, "reset energy left"));
            Assert.Equal("1", Display(document, "lcd backlight"));
        }

        [Fact]
        public void PrintFormatsByThePackageFormattersAndEnumerations()
        {
            // Without --device the values come from the seed through the package's formatters and
            // enumerations.
            XElement document = RunXml("print", "100");
            Assert.Equal("00524B4B", Display(document, "vendor id"));
            Assert.Equal("0001", Display(document, "model id"));
            Assert.Equal("SDWL-1EC", Display(document, "product type"));
        }

        [Theory]
        [InlineData("01", "SDWL-1RI_image.ico", new string[0])]
        [InlineData("02", "SDWL-1EC_image.ico", new[] { "ec set voltage", "ec sensor temperature" })]
        [InlineData("03", "SDWL-1OX_image.ico", new[] { "ox atom" })]
        public void PrintLeavesOutTheParametersOfOtherProductTypes(string productType, string image, string[] own)
        {
            XElement document = RunXml("--device", FrameTests.DeviceFile("1/3=" + productType), "print", "102");
            // The graphic path ends with the icon of the product type patched into 1/3.
            Assert.EndsWith(image, (string)document.Element("GraphicReference").Attribute("path"));
            XElement sensor = document.Elements("DocumentVariables").Single(E => (string)E.Attribute("name") == "Sensor");
            // Every type shows press correction and zero follow first, then its own parameters in
            // order; RI adds none.
            Assert.Equal(new[] { "press correction", "zero follow" }.Concat(own), sensor.Elements("DocumentVariable").Select(E => (string)E.Attribute("name")));
        }

        [Fact]
        public void PrintOfAnUnknownPageGivesNoDocument()
        {
            int exitCode;
            // Trim drops the line ending, so the output must be this single error line and nothing
            // else.
            Assert.Equal("error: the DTM gave no result", FrameTests.Run(out exitCode, "print", "999").Trim());
            Assert.NotEqual(0, exitCode);
        }
    }
}
