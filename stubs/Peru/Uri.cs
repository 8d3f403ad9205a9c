// Stand-in for the Peru library (file-system and utility framework); see README.md.
namespace Peru
{
    public class Uri { }
}
