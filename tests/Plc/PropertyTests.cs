/*
 * Checks the string form and limits of table, interpolation and real property instances, each
 * built directly over its property definition. The rejections tested here all throw
 * ApplicationException.
 */
using System;
using Elrivia.Plc;
using Xunit;

namespace Tests.Plc
{
    public class PropertyTests
    {
        [Fact]
        public void TablePropertyParsesItsStringForm()
        {
            var table = new TablePropertyInstantiation(new TableProperty("Table") { MaxRowCount = 8, DefaultRowCount = 1, MaxValue = 10 });

            // Read as row count 3, values 4, -5 and 6, then maximum 100, minimum -100 and sign
            // flag S.
            table.TableAsString = "3,4,-5,6,100,-100,S";

            Assert.Equal(3, table.RowCount);
            Assert.Equal(-5, table.GetValue(1));
            // The string's maximum of 100 replaces the definition's MaxValue of 10, and SetValue
            // is checked against it, so 101 is refused.
            Assert.Equal(100, table.MaxValue);
            Assert.Equal(-100, table.MinValue);
            Assert.Equal("S", table.SignFlag);
            Assert.Equal("3,4,-5,6,100,-100,S", table.TableAsString);
            Assert.Throws<ApplicationException>(() => table.SetValue(0, 101));
        }

        [Fact]
        public void InterpolationPropertyParsesIndexesThenValues()
        {
            var table = new InterpolationPropertyInstantiation(new InterpolationProperty("Curve") { MaxRowCount = 8, DefaultRowCount = 2 });

            // Read as 2 rows, indexes 10 and 20, values 5 and 7, then maximum 100, minimum 0 and
            // flag U.
            table.TableAsString = "2,10,20,5,7,100,0,U";

            Assert.Equal(20, table.GetIndex(1));
            Assert.Equal(5, table.GetValue(0));
            Assert.Equal("2,10,20,5,7,100,0,U", table.TableAsString);
        }

        [Fact]
        public void DecimalPlacesOutsideTheAllowedRangeAreRefused()
        {
            var real = new RealPropertyInstantiation(new RealProperty("Gain", 1) { MaxDecimalPlaces = 2 });

            real.DecimalPlaces = 2;

            // 3 is above MaxDecimalPlaces and -1 is below zero. Both failed sets leave the earlier
            // 2 in place.
            Assert.Throws<ApplicationException>(() => real.DecimalPlaces = 3);
            Assert.Throws<ApplicationException>(() => real.DecimalPlaces = -1);
            Assert.Equal(2, real.DecimalPlaces);
        }

        [Theory]
        [InlineData("3,1,2")]        // too few fields for three rows
        [InlineData("2,1,x,9,0,U")]  // a value that is not a number
        [InlineData("9,1,2,3,4,5,6,7,8,9,10,0,U")] // more rows than MaxRowCount
        public void MalformedTableStringIsRejected(string text)
        {
            // Only MaxRowCount is set here, which is what the nine-row case exceeds.
            var table = new TablePropertyInstantiation(new TableProperty("Table") { MaxRowCount = 8 });

            Assert.Throws<ApplicationException>(() => table.TableAsString = text);
        }
    }
}
