/*
 * Plain role record with id and name; ToString renders it as, for example, "3 - Reader".
 */
namespace Calmeria.Cargo.ApiKey
{
    public class ApiRoleCargo
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return $"{Id} - {Name}";
        }
    }
}
