// AkkumulerteresultatCargo.cs
// Konvertert fra Delphi schemas/konfigurasjon/AkkumulerteresultatCargo.pas

using System;
using Calmeria.Cargo.Konfigurasjon;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo {
    /// <summary>
    /// Cargo-klasse for akkumulert resultat.
    /// </summary>
    [Serializable]
    public class AkkumulerteresultatCargo {
        private string _navn;
        /// <summary>
        /// int.MinValue marks the integer fields as unset when the parameterless constructor is
        /// used. ResultatPeriode and ResultatTotal start at 0.0 instead, and Navn at null.
        /// </summary>
        private int _akkumulertType = int.MinValue;
        private double _resultatPeriode;
        private double _resultatTotal;
        private bool _isChanged;
        private int _sumType = int.MinValue;
        private int _viewMode = int.MinValue;
        private int _categoryNr = int.MinValue;

        public AkkumulerteresultatCargo() { }

        /// <summary>
        /// Writes the fields directly rather than through the setters, so the new object starts
        /// with IsChanged false.
        /// </summary>
        public AkkumulerteresultatCargo(Int32 akkumulerttype, String navn, double resultatperiode, double resultattotal, Int32 sumtype, Int32 viewMode, Int32 categoryNr) {
            _akkumulertType = akkumulerttype;
            _navn = navn;
            _resultatPeriode = resultatperiode;
            _resultatTotal = resultattotal;
            _sumType = sumtype;
            _viewMode = viewMode;
            _categoryNr = categoryNr;
            _isChanged = false;
        }

        /// <summary>
        /// Takes the type, sum type, view mode and category number from a result-setup cargo.
        /// KategoriNavn becomes Navn and VisningsModus becomes ViewMode. It then chains to the full
        /// constructor with the two result values. A null resultSetupCargo throws
        /// NullReferenceException while the chained arguments are evaluated.
        /// </summary>
        public AkkumulerteresultatCargo(ResultatOppsettCargo resultSetupCargo, double resultatperiode, double resultattotal)
            : this(resultSetupCargo.AkkumulertType, resultSetupCargo.KategoriNavn, resultatperiode, resultattotal, resultSetupCargo.SumType, resultSetupCargo.VisningsModus, resultSetupCargo.KategoriNr) {
        }

        public double ResultatPeriode {
            get { return _resultatPeriode; }
            // Doubles are compared exactly, so a change from 7.5 to 7.5000001 marks the object
            // changed. Assigning NaN over a stored NaN also marks it changed, because NaN never
            // equals itself.
            set { if (value != _resultatPeriode) { _resultatPeriode = value; _isChanged = true; } }
        }

        public double ResultatTotal {
            get { return _resultatTotal; }
            set { if (value != _resultatTotal) { _resultatTotal = value; _isChanged = true; } }
        }

        public Int32 AkkumulertType {
            get { return _akkumulertType; }
            set { if (value != _akkumulertType) { _akkumulertType = value; _isChanged = true; } }
        }

        public Int32 ViewMode {
            get { return _viewMode; }
            set { if (value != _viewMode) { _viewMode = value; _isChanged = true; } }
        }

        public Int32 CategoryNr {
            get { return _categoryNr; }
            set { if (value != _categoryNr) { _categoryNr = value; _isChanged = true; } }
        }

        public String Navn {
            get { return _navn; }
            set { if (value != _navn) { _navn = value; _isChanged = true; } }
        }

        public Int32 SumType {
            get { return _sumType; }
            set { if (value != _sumType) { _sumType = value; _isChanged = true; } }
        }

        /// <summary>
        /// The class only stores this flag and never reads it itself.
        /// </summary>
        public bool IsChanged {
            get { return _isChanged ? true : false; }
            set { _isChanged = value; }
        }
    }
}
