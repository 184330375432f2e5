// Stand-in for the string-hiding class that CtrlTaskList.cs calls. It decodes nothing: each number gives a
// placeholder made from the number alone ("#1938"), distinct per number and never the hidden text.
namespace H1EXj9d6EbsXnUvrBi
{
    public static class xWoDWkWJxXy1LUK3K9
    {
        public static string wDKvRXmjv(int number)
        {
            return "#" + number;
        }
    }
}
