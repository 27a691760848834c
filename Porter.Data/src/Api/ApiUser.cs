/*
 * Maps a row of the api schema's Users table, holding a name, a short prefix, a key and an
 * optional expiry, with lengths capped by attributes.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Porter.Data.Models;

namespace Porter.Data.Api;

[Table("Users", Schema = "api")]
public class ApiUser : ModifiableEntity
{
   [StringLength(30)]
   public string UserName { get; set; }

   [StringLength(7)]
   public string Prefix { get; set; }

   [StringLength(200)]
   public string ApiKey { get; set; }

   public DateTime? Expires { get; set; }
}
