/*
 * Names a collection of ExportSetupCargo keyed by int id, adding no members to its generic base.
 */
using System;

using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Integration.Export 
{

[Serializable]
public class ExportSetupListe : AbstractStatusChangingIdAndCargoDictionary<int, ExportSetupCargo> 
{

} 


} 
