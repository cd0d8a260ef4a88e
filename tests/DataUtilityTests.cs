/*
 * These tests check the spreadsheet utilities. Spreadsheet builds tab-separated text from headers
 * and records. SpreadsheetIni reads tab-separated lines into slash-joined key paths, where an
 * empty leading cell repeats the key from the line above.
 */
using System;
using ObveRio.Creator;
using Xunit;

namespace ObveRio.LinkedMask.Tests
{
    public class DataUtilityTests
    {
        [Fact]
        public void ASpreadsheetWritesItsHeadersAndRecordsAsTabSeparatedLines()
        {
            var spreadsheet = new Spreadsheet();
            SpreadsheetHeader stage = spreadsheet.AddHeader("Stage");
            spreadsheet.CreateRecord();
            spreadsheet.AddData(stage, "Tower1");
            spreadsheet.AddHeader("Deaths");
            spreadsheet.AddData("Deaths", 3);
            spreadsheet.CreateRecord();
            spreadsheet.AddData("Stage", "Tower2");
            // No "Unknown" header exists, and the expected output keeps only two columns, so this
            // value is left out of the text.
            spreadsheet.AddData("Unknown", 1);

            // Adding a header name that already exists returns the existing header rather than a
            // new one.
            Assert.Same(stage, spreadsheet.AddHeader("Stage"));
            // The second record has no Deaths value, so its line ends in an empty cell after the
            // tab.
            Assert.Equal("Stage\tDeaths" + Environment.NewLine + "Tower1\t3" + Environment.NewLine + "Tower2\t" + Environment.NewLine,
                spreadsheet.ToTSV());
        }

        [Fact]
        public void ASpreadsheetIniLineInheritsTheKeysOfTheLineAboveWhereItsCellsAreEmpty()
        {
            // In "\tJump\tForce\t550" the empty first cell takes Player from the line above, which
            // gives Player/Jump/Force. In "\t\tTime\t0.25" both Player and Jump are inherited,
            // which gives Player/Jump/Time.
            var ini = new SpreadsheetIni("Player\tSpeed\t5\n\tJump\tForce\t550\n\t\tTime\t0.25\nBoss\tHealth\t12\n");

            Assert.Equal("5", ini.GetValue("Player/Speed"));
            Assert.Equal(550, ini.GetValueAsInt("Player/Jump/Force"));
            Assert.Equal(0.25f, ini.GetValueAsFloat("Player/Jump/Time"));
            Assert.Equal(12, ini.GetValueAsInt("Boss/Health"));
        }

        [Fact]
        public void ASpreadsheetIniRefusesALineWithoutAKeyAndAPathItDoesNotHold()
        {
            // A line holding only "Lonely" has no value after its key, so the constructor throws,
            // and the message names that line.
            Exception shortLine = Assert.Throws<Exception>(() => new SpreadsheetIni("Player\tSpeed\t5\nLonely\n"));
            Assert.Contains("Lonely", shortLine.Message);

            var ini = new SpreadsheetIni("Player\tSpeed\t5\n");
            Exception unknownPath = Assert.Throws<Exception>(() => ini.GetValue("Player/Height"));
            Assert.Contains("Player/Height", unknownPath.Message);
        }
    }
}
