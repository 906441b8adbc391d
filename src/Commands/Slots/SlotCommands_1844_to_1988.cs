/*
 * Declares 145 Revit external command classes, Cmd1844 through Cmd1988. Each is an empty sealed
 * subclass of SlotCommand with manual transaction mode. None adds a field, method or override, so
 * what any of them does when invoked comes entirely from SlotCommand, and the classes differ only
 * in their names. The separate names give the host a distinct loadable type for each button, while
 * every button runs the same inherited code. No class refers to another, so their order in the
 * file has no meaning and none depends on another having run first.
 */
using Autodesk.Revit.Attributes;

namespace EvroLin.Commands.Slots;

/// <summary>
/// TransactionMode.Manual tells Revit not to wrap the command in a transaction of its own. Any
/// change to the model must be made inside a transaction that the inherited code starts and commits
/// itself. Every class here uses the same mode. Changing it on one slot would make that slot run
/// the same inherited code under different transaction rules from its siblings.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1844 : SlotCommand { public Cmd1844() { } }
/// <summary>
/// The host locates a command by its full class name, namespace included. Renaming a class,
/// renumbering it or moving it out of EvroLin.Commands.Slots changes the name the registration
/// points to, and that button then fails to load. A number may be reused only once its button no
/// longer points at the class.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1845 : SlotCommand { public Cmd1845() { } }
/// <summary>
/// The explicit empty constructor is exactly what the compiler would generate if it were left out.
/// Writing it keeps a public parameterless constructor in plain view, and Revit needs one to create
/// the command object when its button is pressed. Adding a constructor with parameters without also
/// keeping this one would leave the class impossible to create from its button.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1846 : SlotCommand { public Cmd1846() { } }
/// <summary>
/// Because the class is sealed, no per-slot subclass can be derived from a slot to give it behavior
/// of its own. A change to what a slot does therefore has to be made in SlotCommand, and from there
/// it reaches all 145 classes in this file at once, not just the one being edited.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1847 : SlotCommand { public Cmd1847() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1848 : SlotCommand { public Cmd1848() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1849 : SlotCommand { public Cmd1849() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1850 : SlotCommand { public Cmd1850() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1851 : SlotCommand { public Cmd1851() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1852 : SlotCommand { public Cmd1852() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1853 : SlotCommand { public Cmd1853() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1854 : SlotCommand { public Cmd1854() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1855 : SlotCommand { public Cmd1855() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1856 : SlotCommand { public Cmd1856() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1857 : SlotCommand { public Cmd1857() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1858 : SlotCommand { public Cmd1858() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1859 : SlotCommand { public Cmd1859() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1860 : SlotCommand { public Cmd1860() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1861 : SlotCommand { public Cmd1861() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1862 : SlotCommand { public Cmd1862() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1863 : SlotCommand { public Cmd1863() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1864 : SlotCommand { public Cmd1864() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1865 : SlotCommand { public Cmd1865() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1866 : SlotCommand { public Cmd1866() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1867 : SlotCommand { public Cmd1867() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1868 : SlotCommand { public Cmd1868() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1869 : SlotCommand { public Cmd1869() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1870 : SlotCommand { public Cmd1870() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1871 : SlotCommand { public Cmd1871() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1872 : SlotCommand { public Cmd1872() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1873 : SlotCommand { public Cmd1873() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1874 : SlotCommand { public Cmd1874() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1875 : SlotCommand { public Cmd1875() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1876 : SlotCommand { public Cmd1876() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1877 : SlotCommand { public Cmd1877() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1878 : SlotCommand { public Cmd1878() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1879 : SlotCommand { public Cmd1879() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1880 : SlotCommand { public Cmd1880() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1881 : SlotCommand { public Cmd1881() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1882 : SlotCommand { public Cmd1882() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1883 : SlotCommand { public Cmd1883() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1884 : SlotCommand { public Cmd1884() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1885 : SlotCommand { public Cmd1885() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1886 : SlotCommand { public Cmd1886() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1887 : SlotCommand { public Cmd1887() { } }
/// <summary>
/// The classes carry no state of their own and are built with no arguments. So at run time the only
/// thing that can tell Cmd1888 apart from Cmd1887 or any other sibling is the concrete type of the
/// object. Two instances of the same slot class behave identically in everything this file
/// declares.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1888 : SlotCommand { public Cmd1888() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1889 : SlotCommand { public Cmd1889() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1890 : SlotCommand { public Cmd1890() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1891 : SlotCommand { public Cmd1891() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1892 : SlotCommand { public Cmd1892() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1893 : SlotCommand { public Cmd1893() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1894 : SlotCommand { public Cmd1894() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1895 : SlotCommand { public Cmd1895() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1896 : SlotCommand { public Cmd1896() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1897 : SlotCommand { public Cmd1897() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1898 : SlotCommand { public Cmd1898() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1899 : SlotCommand { public Cmd1899() { } }
/// <summary>
/// The numbers run without a gap from 1844 to 1988, matching the range in the file name: 1988 -
/// 1844 + 1 = 145 classes. The position of any class follows from its number. For example, Cmd1900
/// is 1900 - 1844 = 56 places after Cmd1844, and Cmd1988 is 1988 - 1900 = 88 places after Cmd1900.
/// Counting from either end after an edit will show a missing number.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1900 : SlotCommand { public Cmd1900() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1901 : SlotCommand { public Cmd1901() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1902 : SlotCommand { public Cmd1902() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1903 : SlotCommand { public Cmd1903() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1904 : SlotCommand { public Cmd1904() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1905 : SlotCommand { public Cmd1905() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1906 : SlotCommand { public Cmd1906() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1907 : SlotCommand { public Cmd1907() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1908 : SlotCommand { public Cmd1908() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1909 : SlotCommand { public Cmd1909() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1910 : SlotCommand { public Cmd1910() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1911 : SlotCommand { public Cmd1911() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1912 : SlotCommand { public Cmd1912() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1913 : SlotCommand { public Cmd1913() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1914 : SlotCommand { public Cmd1914() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1915 : SlotCommand { public Cmd1915() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1916 : SlotCommand { public Cmd1916() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1917 : SlotCommand { public Cmd1917() { } }
/// <summary>
/// Two classes with the same name in one namespace do not compile, so a duplicated number is caught
/// when the project is built. A number that is simply left out compiles without complaint, and the
/// problem only appears when a button that still points at it is pressed.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1918 : SlotCommand { public Cmd1918() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1919 : SlotCommand { public Cmd1919() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1920 : SlotCommand { public Cmd1920() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1921 : SlotCommand { public Cmd1921() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1922 : SlotCommand { public Cmd1922() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1923 : SlotCommand { public Cmd1923() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1924 : SlotCommand { public Cmd1924() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1925 : SlotCommand { public Cmd1925() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1926 : SlotCommand { public Cmd1926() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1927 : SlotCommand { public Cmd1927() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1928 : SlotCommand { public Cmd1928() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1929 : SlotCommand { public Cmd1929() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1930 : SlotCommand { public Cmd1930() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1931 : SlotCommand { public Cmd1931() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1932 : SlotCommand { public Cmd1932() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1933 : SlotCommand { public Cmd1933() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1934 : SlotCommand { public Cmd1934() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1935 : SlotCommand { public Cmd1935() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1936 : SlotCommand { public Cmd1936() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1937 : SlotCommand { public Cmd1937() { } }
/// <summary>
/// The attribute, the sealed modifier, the base class and the empty constructor are the same on
/// every class in this file, and nothing here checks that they stay that way. A class edited by
/// hand to differ in any of these no longer matches the pattern the rest follow, even though it
/// still compiles.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1938 : SlotCommand { public Cmd1938() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1939 : SlotCommand { public Cmd1939() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1940 : SlotCommand { public Cmd1940() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1941 : SlotCommand { public Cmd1941() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1942 : SlotCommand { public Cmd1942() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1943 : SlotCommand { public Cmd1943() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1944 : SlotCommand { public Cmd1944() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1945 : SlotCommand { public Cmd1945() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1946 : SlotCommand { public Cmd1946() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1947 : SlotCommand { public Cmd1947() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1948 : SlotCommand { public Cmd1948() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1949 : SlotCommand { public Cmd1949() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1950 : SlotCommand { public Cmd1950() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1951 : SlotCommand { public Cmd1951() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1952 : SlotCommand { public Cmd1952() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1953 : SlotCommand { public Cmd1953() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1954 : SlotCommand { public Cmd1954() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1955 : SlotCommand { public Cmd1955() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1956 : SlotCommand { public Cmd1956() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1957 : SlotCommand { public Cmd1957() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1958 : SlotCommand { public Cmd1958() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1959 : SlotCommand { public Cmd1959() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1960 : SlotCommand { public Cmd1960() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1961 : SlotCommand { public Cmd1961() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1962 : SlotCommand { public Cmd1962() { } }
/// <summary>
/// Adding a class inside the range, for example between Cmd1963 and Cmd1964, is impossible without
/// renumbering, because every number from 1844 to 1988 is already taken. A new slot therefore goes
/// after the last number, beyond the range this file's name describes.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1963 : SlotCommand { public Cmd1963() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1964 : SlotCommand { public Cmd1964() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1965 : SlotCommand { public Cmd1965() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1966 : SlotCommand { public Cmd1966() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1967 : SlotCommand { public Cmd1967() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1968 : SlotCommand { public Cmd1968() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1969 : SlotCommand { public Cmd1969() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1970 : SlotCommand { public Cmd1970() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1971 : SlotCommand { public Cmd1971() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1972 : SlotCommand { public Cmd1972() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1973 : SlotCommand { public Cmd1973() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1974 : SlotCommand { public Cmd1974() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1975 : SlotCommand { public Cmd1975() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1976 : SlotCommand { public Cmd1976() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1977 : SlotCommand { public Cmd1977() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1978 : SlotCommand { public Cmd1978() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1979 : SlotCommand { public Cmd1979() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1980 : SlotCommand { public Cmd1980() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1981 : SlotCommand { public Cmd1981() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1982 : SlotCommand { public Cmd1982() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1983 : SlotCommand { public Cmd1983() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1984 : SlotCommand { public Cmd1984() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1985 : SlotCommand { public Cmd1985() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1986 : SlotCommand { public Cmd1986() { } }
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1987 : SlotCommand { public Cmd1987() { } }
/// <summary>
/// Cmd1988 closes the range given in the file name. A class added after it would fall outside 1844
/// to 1988, so the file name would no longer describe its contents.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class Cmd1988 : SlotCommand { public Cmd1988() { } }
