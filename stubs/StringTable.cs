/*
 * Stand-in for the library's hidden string table. The real texts are not reconstructed: each
 * GetTextN() answers its own key, "TextN", so tests and tries address an entry by that key.
 */
namespace Resources
{
    /// <summary>
    /// Each getter here gives back its own key, so a message built as GetText25() + ": " + name
    /// reads "Text25: name", and a test can match on that key.
    /// </summary>
    public static class StringTable
    {
        public static string GetText0() { return "Text0"; }
        public static string GetText2() { return "Text2"; }
        public static string GetText20() { return "Text20"; }
        public static string GetText22() { return "Text22"; }
        public static string GetText23() { return "Text23"; }
        public static string GetText24() { return "Text24"; }
        public static string GetText25() { return "Text25"; }
        public static string GetText26() { return "Text26"; }
        public static string GetText27() { return "Text27"; }
        public static string GetText28() { return "Text28"; }
        public static string GetText29() { return "Text29"; }
        public static string GetText30() { return "Text30"; }
        public static string GetText31() { return "Text31"; }
        public static string GetText32() { return "Text32"; }
        public static string GetText33() { return "Text33"; }
        public static string GetText34() { return "Text34"; }
        public static string GetText35() { return "Text35"; }
        public static string GetText36() { return "Text36"; }
        public static string GetText37() { return "Text37"; }
        public static string GetText38() { return "Text38"; }
        public static string GetText39() { return "Text39"; }
        public static string GetText40() { return "Text40"; }
        public static string GetText41() { return "Text41"; }
        public static string GetText42() { return "Text42"; }
        public static string GetText43() { return "Text43"; }
        public static string GetText44() { return "Text44"; }
        public static string GetText45() { return "Text45"; }
        public static string GetText46() { return "Text46"; }
        public static string GetText47() { return "Text47"; }
        public static string GetText59() { return "Text59"; }
        public static string GetText107() { return "Text107"; }
        public static string GetText180() { return "Text180"; }
        public static string GetText181() { return "Text181"; }
        public static string GetText182() { return "Text182"; }
        public static string GetText183() { return "Text183"; }
        public static string GetText184() { return "Text184"; }
        public static string GetText185() { return "Text185"; }
        public static string GetText186() { return "Text186"; }
        public static string GetText187() { return "Text187"; }
        public static string GetText188() { return "Text188"; }
        public static string GetText189() { return "Text189"; }
        public static string GetText190() { return "Text190"; }
        public static string GetText191() { return "Text191"; }
        public static string GetText192() { return "Text192"; }
        public static string GetText193() { return "Text193"; }
        public static string GetText194() { return "Text194"; }
        public static string GetText195() { return "Text195"; }
        public static string GetText196() { return "Text196"; }
        public static string GetText197() { return "Text197"; }
        public static string GetText198() { return "Text198"; }
        public static string GetText199() { return "Text199"; }
        public static string GetText200() { return "Text200"; }
        public static string GetText201() { return "Text201"; }
        public static string GetText202() { return "Text202"; }
        public static string GetText203() { return "Text203"; }
        public static string GetText204() { return "Text204"; }
        public static string GetText205() { return "Text205"; }
        public static string GetText206() { return "Text206"; }
        public static string GetText207() { return "Text207"; }
        public static string GetText208() { return "Text208"; }
        public static string GetText209() { return "Text209"; }
        public static string GetText210() { return "Text210"; }
        public static string GetText211() { return "Text211"; }
        public static string GetText212() { return "Text212"; }
        public static string GetText213() { return "Text213"; }
        public static string GetText214() { return "Text214"; }
        public static string GetText215() { return "Text215"; }
        public static string GetText216() { return "Text216"; }
        public static string GetText217() { return "Text217"; }
        public static string GetText218() { return "Text218"; }
        public static string GetText219() { return "Text219"; }
        public static string GetText220() { return "Text220"; }
        public static string GetText221() { return "Text221"; }
        public static string GetText224() { return "Text224"; }
        public static string GetText225() { return "Text225"; }
        public static string GetText227() { return "Text227"; }
        public static string GetText228() { return "Text228"; }
        public static string GetText229() { return "Text229"; }
    }
}
