/*
 * Holds five optional integer fields as one form object, with no logic or validation.
 */
namespace Integrador
{
    public class DisposotivoForm
    {
        public DisposotivoForm()
        {
            
        }
        /// <summary>
        /// Each property is a nullable int, so null means unset, which is different from zero.
        /// </summary>
        public int? Bloco { get; set; }
        public int? Unidade { get; set; }
        public int? Usuario { get; set; }
        public int? Grupo { get; set; }
        public int? Tipo { get; set; }
    }
}
