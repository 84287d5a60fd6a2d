/*
 * Entity with one row per year, keyed by the caller-supplied ano. Its sincronizado flag records
 * whether that year has been synchronized.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class SincronismoRetroativo
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [System.ComponentModel.DataAnnotations.Key]
        public int ano { get; set; }

        public bool sincronizado { get; set; }

        public SincronismoRetroativo() { }
    }
}
