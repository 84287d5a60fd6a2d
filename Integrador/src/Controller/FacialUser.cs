/*
 * Describes one user record that combines card data, validity dates, access doors and time
 * sections. Most values are kept as strings; only the status, the first-entry flag and the lists
 * are typed. ToString turns the whole object into JSON with Newtonsoft's default settings.
 */
using Integrador.Controller;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Integrador.Controller
{
    public class FacialUser
    {
        public string CardName { get; set; }
        public string CardNo { get; set; }
        public string CardStatus { get; set; }
        public string CardType { get; set; }
        public string CitizenIDNo { get; set; }
        public string DynamicCheckCode { get; set; }
        public string FirstEnter { get; set; }
        public string Handicap { get; set; }
        public string IsValid { get; set; }
        public string Password { get; set; }
        public string RecNo { get; set; }
        public string RepeatEnterRouteTimeout { get; set; }
        public string UseTime { get; set; }
        public string UserID { get; set; }
        public string UserType { get; set; }
        public string VTOPosition { get; set; }
        public string ValidDateEnd { get; set; }
        public string ValidDateStart { get; set; }
        public string Picture { get; set; }
        public string UserName { get; set; }
        public bool IsFirstEnter { get; set; }
        public int UserStatus { get; set; }
        public List<int> SpecialDaysSchedule { get; set; }
        public List<int> Doors { get; set; }

        public List<int> TimeSections { get; set; }
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }

        /// <summary>
        /// Every public property is written, including Password and Picture, and unset ones appear
        /// as null, so anything that logs this string records those values too.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

    }

}
