/*
 * Six separator choices for Configuration.NumberingSeparator; Space, the zero value, is the
 * default.
 */
namespace ralriTro.Enums;

public enum NumberingSeparator
{
    Space,
    Dot,
    Dash,
    Sharp,
    DollarSign,
    Slash
}
