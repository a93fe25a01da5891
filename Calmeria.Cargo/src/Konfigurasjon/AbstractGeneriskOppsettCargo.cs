/*
 * Base for settings objects whose values live in a key-to-value dictionary. In the constructor,
 * reflection binds each attributed non-public field of the concrete subclass to the dictionary
 * entry with that field's key. Missing entries are created, and entries whose shape (single value
 * or list) does not match the field are converted. A copy of the dictionary's entries is then kept
 * as the original state. Nye, Endrede and Slettede compare the current values against that copy
 * and against each value's own IsNew/IsChanged flags, and IsChanged combines their results with a
 * local flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Calmeria.Cargo.Felles;
using SupportLibrary.Exceptions;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Konfigurasjon
{
	[Serializable()]
	public abstract class AbstractGeneriskOppsettCargo : IPersistable, IOppsett
	{
		#region member variables

		/// <summary>
		/// Current values by key. In the loading constructor this is the caller's own dictionary,
		/// so the entries InitialiserVerdier adds or replaces appear in it too.
		/// </summary>
		private readonly Dictionary<string, IGeneriskOppsettVerdi> _verdier;
		/// <summary>
		/// Entries present right after construction; they refer to the same value objects as
		/// _verdier, and Slettede compares keys against this copy.
		/// </summary>
		private readonly Dictionary<string, IGeneriskOppsettVerdi> _originaleVerdier;

		private readonly int _oppsettId;
		private readonly string _oppsettType;
		/// <summary>
		/// The constructor for new setups never assigns this, so it keeps the initializer value.
		/// </summary>
		private readonly DateTime _sistEndret = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		protected bool _isChanged = false;
		private bool _kanBrukesAvAndre;
		private string _brukerId;
		private string _navn;

		private string _lastModifiedBy;
		#endregion

		#region constructors
		protected AbstractGeneriskOppsettCargo(int oppsettId, string navn, string brukerId, bool kanBrukesAvAndre, DateTime sistEndret, Dictionary<string, IGeneriskOppsettVerdi> verdier, string lastModifiedBy)
		{
			this._oppsettType = GetType().FullName;
			this._oppsettId = oppsettId;
			this._navn = navn;
			this._verdier = verdier;
			this._isChanged = false;
			this._kanBrukesAvAndre = kanBrukesAvAndre;
			this._brukerId = brukerId;
			this._sistEndret = sistEndret;
			this._lastModifiedBy = lastModifiedBy;
			_originaleVerdier = new Dictionary<string, IGeneriskOppsettVerdi>();

			// Runs inside the base constructor, so the reflected field writes and the property
			// setters called by SetPropertyDefaultValue happen before the subclass constructor
			// body. Because it runs before the copy below, any key it adds or replaces is counted
			// as original, and Slettede reports it if it is later removed.
			InitialiserVerdier(verdier);

			foreach (KeyValuePair<string, IGeneriskOppsettVerdi> verdi in verdier)
			{
				// Only setups loaded through this constructor call EnableManagement on their
				// lists; the new-setup constructor does not.
				if (verdi.Value is GeneriskOppsettCargoVerdiListe)
				{
					((GeneriskOppsettCargoVerdiListe)verdi.Value).EnableManagement();
				}
				_originaleVerdier.Add(verdi.Key, verdi.Value);
			}
		}

		protected AbstractGeneriskOppsettCargo(string brukerId, string navn)
		{
			this._oppsettType = GetType().FullName;
			this._oppsettId = -1;
			// A new setup starts as changed and new (id -1).
			this._isChanged = true;
			this._brukerId = brukerId;
			this._navn = navn;

			Dictionary<string, IGeneriskOppsettVerdi> verdier = new Dictionary<string, IGeneriskOppsettVerdi>();

			InitialiserVerdier(verdier);

			_originaleVerdier = new Dictionary<string, IGeneriskOppsettVerdi>();

			foreach (KeyValuePair<string, IGeneriskOppsettVerdi> verdi in verdier)
			{
				_originaleVerdier.Add(verdi.Key, verdi.Value);
			}

			// Assigned only after initialisation, so Verdier is null while subclass setters run
			// from SetPropertyDefaultValue during construction of a new setup.
			this._verdier = verdier;
		}
		#endregion

		#region properties

		public Dictionary<string, IGeneriskOppsettVerdi> Verdier
		{
			get { return _verdier; }
		}

		/// <summary>
		/// Returns the same enum member whatever the subclass; OppsettType returns the runtime
		/// type's full name instead.
		/// </summary>
		public oppsettCargoTypeEnum OppsettType1
		{
			get { return oppsettCargoTypeEnum.DagligOppfoelging; }
		}

		public bool IsChanged
		{
			get
			{
				// Example: a loaded setup with _isChanged false and one list item added gives
				// Nye().Count 1, so the result is true. There is no setter, so this value can only
				// drop back to false once the value objects themselves report nothing new, changed
				// or deleted.
				bool ret = _isChanged;

				if (!ret)
				{
					if ((Nye().Count > 0) || (Endrede().Count > 0) || (Slettede().Count > 0))
					{
						ret = true;
					}
				}

				return ret;
			}
		}

		public bool IsNew
		{
			get { return (_oppsettId == -1); }
		}

		public bool KanBrukesAvAndre
		{
			get { return _kanBrukesAvAndre; }
			set
			{
				if (value != _kanBrukesAvAndre)
				{
					_kanBrukesAvAndre = value;
					_isChanged = true;
				}
			}
		}

		public string BrukerId
		{
			get { return _brukerId; }
			set
			{
				if (value != _brukerId)
				{
					_brukerId = value;
					_isChanged = true;
				}
			}
		}

		public string Navn
		{
			get { return _navn; }
			set
			{
				if (value != _navn)
				{
					_isChanged = true;
					_navn = value;
				}
			}
		}

		public DateTime SistEndret
		{
			get { return _sistEndret; }
		}

		public int OppsettId
		{
			get { return _oppsettId; }
		}

		public string OppsettType
		{
			get { return _oppsettType; }
		}

		public string LastModifiedBy
		{
			get { return _lastModifiedBy; }
			set
			{
				if (value != _lastModifiedBy)
				{
					_lastModifiedBy = value;
					_isChanged = true;
				}
			}
		}

		#endregion

		#region public API

		public List<IGeneriskOppsettVerdi> Endrede()
		{
			List<IGeneriskOppsettVerdi> ret = new List<IGeneriskOppsettVerdi>();
			foreach (KeyValuePair<string, IGeneriskOppsettVerdi> d in _verdier)
			{
				// A list contributes the changed items reported by its own Endrede; a single value
				// is listed only if it is changed and not new, because Nye returns the new ones.
				if (d.Value.ErListe)
				{
					ret.AddRange(((GeneriskOppsettCargoVerdiListe)d.Value).Endrede());
				}
				else if (d.Value.IsChanged)
				{
					if (!d.Value.IsNew)
					{
						ret.Add(d.Value);
					}
				}
			}

			return ret;
		}

		public List<IGeneriskOppsettVerdi> Slettede()
		{
			List<IGeneriskOppsettVerdi> ret = new List<IGeneriskOppsettVerdi>();
			// Walks the original entries, so a value added after construction and then removed
			// never appears here.
			foreach (KeyValuePair<string, IGeneriskOppsettVerdi> d in _originaleVerdier)
			{
				if (!_verdier.ContainsKey(d.Key))
				{
					// When a whole list key has been removed, only what that list's own Slettede
					// reports is returned, not the items still inside it.
					if (d.Value.ErListe)
					{
						GeneriskOppsettCargoVerdiListe liste = (GeneriskOppsettCargoVerdiListe)d.Value;
						ret.AddRange(liste.Slettede());
					}
					else
					{
						ret.Add(d.Value);
					}
				}
				else if (_verdier[d.Key].ErListe)
				{
					GeneriskOppsettCargoVerdiListe gjeldendeListe = (GeneriskOppsettCargoVerdiListe)_verdier[d.Key];
					ret.AddRange(gjeldendeListe.Slettede());
				}
			}
			return ret;
		}

		public List<IGeneriskOppsettVerdi> Nye()
		{
			List<IGeneriskOppsettVerdi> ret = new List<IGeneriskOppsettVerdi>();
			foreach (KeyValuePair<string, IGeneriskOppsettVerdi> d in _verdier)
			{
				if (!d.Value.ErListe)
				{
					if (d.Value.IsNew)
					{
						ret.Add(d.Value);
					}
				}
				else
				{
					// Each list item is tested separately; the list object itself is never
					// returned.
					foreach (GeneriskOppsettCargoVerdi v in (GeneriskOppsettCargoVerdiListe)d.Value)
					{
						if (v.IsNew)
						{
							ret.Add(v);
						}
					}
				}
			}
			return ret;
		}
		#endregion

		#region private methods

		private void InitialiserVerdier(IDictionary<string, IGeneriskOppsettVerdi> verdier)
		{
			// DeclaredOnly on the runtime type picks up only the private and protected fields
			// declared by the most derived class; attributed fields in an intermediate class are
			// skipped.
			FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

			foreach (FieldInfo field in fields)
			{
				Attribute[] attributes = Attribute.GetCustomAttributes(field);

				foreach (Attribute attribute in attributes)
				{
					KonfigurasjonsFeltAttribute att = (attribute as KonfigurasjonsFeltAttribute);
					if (att != null)
					{
						Type fieldType = field.FieldType;

						string noekkel = att.Noekkel;

						if (verdier.ContainsKey(noekkel))
						{
							if (verdier[noekkel] is GeneriskOppsettCargoVerdi && field.FieldType == typeof(GeneriskOppsettCargoVerdiListe))
							{
								//
								// tidligere innstilling var en verdi, men siden den skulle
								// være av typen liste, er vi nødt til å lage en liste av
								// denne og legge inn i oppsettet
								//
								GeneriskOppsettCargoVerdi c = (GeneriskOppsettCargoVerdi)verdier[noekkel];
								// OppsettId is already assigned by both constructors when this
								// runs. The stored single value becomes the only item of a new
								// list, which replaces it in the dictionary.
								GeneriskOppsettCargoVerdiListe container = new GeneriskOppsettCargoVerdiListe(OppsettId, c.Noekkel) { c };
								field.SetValue(this, container);
								verdier.Remove(c.Noekkel);
								verdier.Add(container.Noekkel, container);
							}
							else if (verdier[noekkel] is GeneriskOppsettCargoVerdiListe && field.FieldType == typeof(GeneriskOppsettCargoVerdi))
							{
								//
								// tidligere innstilling var en liste, men siden vi bruker
								// innstillingen som en enkeltverdi, tar vi elementet
								// med høyeste id i listen
								//
								GeneriskOppsettCargoVerdiListe liste = (GeneriskOppsettCargoVerdiListe)verdier[noekkel];
								// Example: items with VerdiId 3, 7 and 5 bind item 7 to the field,
								// while the dictionary keeps the whole list under the key. An
								// empty stored list makes Max throw InvalidOperationException.
								int maxId = liste.Max(x => x.VerdiId);
								GeneriskOppsettCargoVerdi verdi = liste.First(x => x.VerdiId == maxId);
								field.SetValue(this, verdi);
							}
							else
							{
								//
								// type er ok, legger inn i feltet
								//
								field.SetValue(this, verdier[noekkel]);
							}
						}
						else
						{
							if (fieldType == typeof(GeneriskOppsettCargoVerdi))
							{
								//
								// legger til individuelle verdier som standard
								// hvis ikke annet er angitt
								//
								GeneriskOppsettCargoVerdi verdi = new GeneriskOppsettCargoVerdi(noekkel, OppsettId);
								field.SetValue(this, verdi);
								verdier.Add(verdi.Noekkel, verdi);
								// The key is also used as a property name, so the subclass needs a
								// public property with exactly that name; otherwise GetProperty
								// returns null and this call fails.
								SetPropertyDefaultValue(noekkel);
							}
							else if (fieldType == typeof(GeneriskOppsettCargoVerdiListe))
							{
								//
								// legger til verdi-lister
								//
								GeneriskOppsettCargoVerdiListe verdiListe = new GeneriskOppsettCargoVerdiListe(OppsettId, noekkel);
								field.SetValue(this, verdiListe);
								verdier.Add(verdiListe.Noekkel, verdiListe);
							}
							else
							{
								// Any other field type with this attribute aborts construction.
								throw new InvalidParameterException("DagligOppfoelgingOppsettCargo har et privat felt tagget med et KonfigurasjonsFeltAttribute - men feltet er ikke av typen DagligOppfoelgingOppsettCargoVerdi eller DagligOppfoelgingOppsettCargoVerdiListe men av typen " + fieldType);
							}
						}
					}
				}
			}
		}

		private void SetPropertyDefaultValue(String propertyName)
		{
			Type propertyType = GetType().GetProperty(propertyName).PropertyType;

			// Only value-type properties are reset, to their default (0 for int, false for bool),
			// through the public setter; reference-type properties are left untouched.
			if (propertyType.IsValueType)
			{
				GetType().InvokeMember(propertyName, BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance, Type.DefaultBinder, this, new object[] { Activator.CreateInstance(propertyType) });
			}
		}

		#endregion
	}
}
