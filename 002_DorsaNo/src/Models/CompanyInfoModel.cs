namespace DorsaNo.Models
{
    public class CompanyInfoModel
    {
        public CompanyInfoModel(int id, string name, string description, string email, string url)
        {
            Id = id;
            Name = name;
            Description = description;
            Email = email;
            Url = url;
        }

        public int Id { get; }
        public string Name { get; }
        public string Description { get; }
        public string Email { get; }

        /// <summary>
        /// Settable, so the page can add a missing scheme before opening it.
        /// </summary>
        public string Url { get; set; }
    }
}
