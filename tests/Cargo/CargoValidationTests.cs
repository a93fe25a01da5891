/*
 * Runs Enterprise Library validation on cargo objects and checks a few cargo behaviours. These
 * cover range and self-validation failures, the overtime factor shown as a percentage, change
 * tracking in a relation list, parsing of extra calculation parameters, and clearing a user name.
 */
using System;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Person;
using Calmeria.Resources;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Xunit;

namespace Backend.Tests.Cargo
{
    public class CargoValidationTests
    {
        /// <summary>
        /// Every field is inside its rule here, so each test breaks exactly one rule and can expect
        /// a single failure.
        /// </summary>
        private static AnsattTilleggCargo ValidTillegg()
        {
            return new AnsattTilleggCargo
            {
                Prosentverdi = 50,
                FraDato = new DateTime(2024, 1, 1),
                TilDato = new DateTime(2024, 12, 31)
            };
        }

        [Fact]
        public void ValidCargoPasses()
        {
            Assert.True(Validation.Validate(ValidTillegg()).IsValid);
        }

        [Fact]
        public void ValueOutsideItsRangeFailsWithTheAttributesMessage()
        {
            var tillegg = ValidTillegg();
            tillegg.Prosentverdi = 150;

            // Assert.Single also proves that no other rule fails. Only the out-of-range value
            // should be reported.
            var failure = Assert.Single(Validation.Validate(tillegg));

            Assert.Equal("Prosentverdi", failure.Key);
            Assert.Equal(WinTid.Validation_FieldValueMustBeBetween, failure.Message);
        }

        [Fact]
        public void SelfValidationMethodIsRun()
        {
            var tillegg = ValidTillegg();
            // TilDato now falls a day before FraDato. This can only be caught by a check that
            // compares two fields, and the failure is reported under the TilDato key.
            tillegg.TilDato = new DateTime(2023, 12, 31);

            var failure = Assert.Single(Validation.Validate(tillegg));

            Assert.Equal("TilDato", failure.Key);
            Assert.Equal(WinTid.Validation_FieldFromDateLessThanToDate, failure.Message);
        }

        [Fact]
        public void OvertimeFactorIsStoredAsItsPercentage()
        {
            var lonnsgruppe = new LonnsgruppeCargo { FactorForOt1 = 1.15 };

            // A factor of 1.15 is read back as 115, the factor times 100.
            Assert.Equal(115, lonnsgruppe.ProsentsatsForOt1);
        }

        [Fact]
        public void MovingALoadedFixedOvertimeCodeMarksItsListChanged()
        {
            var list = new RelationCargoList<FastOvertidsKodeCargo>(new[] { new FastOvertidsKodeCargo(5, 1, new DateTime(2024, 1, 1), 1) });

            // Editing an item that was passed in at construction must be enough to flag the list,
            // without any add or remove.
            list[0].AnsattNr = 6;

            Assert.True(list.IsChanged);
        }

        [Fact]
        public void ParsedSupplementKeepsItsParam5()
        {
            var extra = new CalculationExtraCargo { BerTillDagnr5 = 3, BerTillParam5 = 7.5 };

            // Day number 5 and param 5 are both set, and the parsed value must carry param 5
            // through unchanged.
            Assert.Equal(7.5, CalculationExtrasCargo.ParseFromExtraCargo(extra, 1).CalculationExtraParam5);
        }

        [Fact]
        public void UserNameOfAPersonWithABrukerCanBeCleared()
        {
            var person = new PersonCargoNew(true, true) { UserName = "ola" };

            person.UserName = null;

            // Clearing UserName must reach the linked Bruker and empty its id.
            Assert.Null(person.Bruker.BrukerId);
            // No result is checked. The test fails only if validating the person with a cleared
            // name throws.
            Validation.Validate(person);
        }
    }
}
