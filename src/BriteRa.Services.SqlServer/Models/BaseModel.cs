/*
 * Root entity base that gives each derived model a Guid primary key marked as generated on add,
 * plus a creation timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BriteRa.Services.SqlServer.Models
{
    public class BaseModel
    {
        /// <summary>
        /// Primary key field.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        public DateTime DateCreated { get; set; }
    }
}
