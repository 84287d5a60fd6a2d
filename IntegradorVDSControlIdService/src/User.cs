/*
 * Carries a user's card number, pin, password, name, privilege and disable value, plus one
 * DispositivoModulo and a list of credentials.
 */
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using Newtonsoft.Json;
using System.Web.Script.Serialization;

namespace IntegradorVDSControlIdService
{
    public class User
    {
        public string CardNo { get; set; }

        public string Pin { get; set; }

        public string Password { get; set; }

        public string Name { get; set; }

        public int Privilege { get; set; }

        public int Disable { get; set; }

        public DispositivoModulo DispositivoModulo { get; set; }

        // Cartões e senhas pendentes que este registro grava: salvos quando o terminal o aceita.
        public System.Collections.Generic.List<DispositivoModulo> Credenciais { get; set; } = new System.Collections.Generic.List<DispositivoModulo>();

        public User() { }

        /// <summary>
        /// Fills the six scalar fields only, leaving DispositivoModulo null and Credenciais as its
        /// empty initial list.
        /// </summary>
        public User(string cardNo, string pin, string password, string name, int privilege, int disable)
        {
            this.CardNo = cardNo;
            this.Pin = pin;
            this.Password = password;
            this.Name = name;
            this.Privilege = privilege;
            this.Disable = disable;
        }

        public override string ToString()
        {
            // Disable, DispositivoModulo and Credenciais are left out of the line.
            return "CardNo=" + CardNo + "\t" + "Pin=" + Pin + "\t" + "Password=" + Password + "\t" + "Name=" + Name + "\t" + "Privilege=" + Privilege;
        }
    }
}
