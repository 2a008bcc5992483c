namespace zalteno.Models
{
    /// <summary>
    /// Generic list row (user, department, article, client, setting) shown by the collection views.
    /// </summary>
    public class Item
    {
        public int Id { get; set; }
        public string Denumire { get; set; }
        public string Description { get; set; }
        public string LeftText { get; set; }
        public string RightText { get; set; }
        public string Imagine { get; set; }
        public bool IsVisible { get; set; }
        public bool IsTextVisible { get; set; } = true;
        public bool IsToggled { get; set; }
    }
}
