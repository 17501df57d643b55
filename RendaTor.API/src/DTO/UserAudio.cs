/*
 * Holds a user's audio settings, deserialized by matching JSON keys to these snake_case names. The
 * phone, conference, mod_code and free-number fields each have a default_ twin. default_provider
 * and default_sip_uri have no such twin.
 */
namespace RendaTor.API.DTO
{
    public class UserAudio
    {
        public int id { get; set; }
        public bool uses_default { get; set; }
        public bool can_customize { get; set; }
        public string phone_number_free { get; set; }
        public string phone_number { get; set; }
        public string conf_number { get; set; }
        public string mod_code { get; set; }
        public string default_phone_number { get; set; }
        public string default_conf_number { get; set; }
        public string default_mod_code { get; set; }
        public string default_phone_number_free { get; set; }
        public string default_provider { get; set; }
        public string default_sip_uri { get; set; }
    }
}
