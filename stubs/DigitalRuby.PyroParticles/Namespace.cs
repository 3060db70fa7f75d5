// Stand-in for Fire & Spell Effects (DigitalRuby.PyroParticles): src imports the namespace but uses no type from it.
namespace DigitalRuby.PyroParticles { internal static class NamespaceMarker { } }
