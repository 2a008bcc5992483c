/*
 * Backs the article catalog page. OnAppearing loads the enabled departments. Selecting a
 * department loads its articles, and selecting an article, or running AddCommand, opens
 * ArticolEdit with the id in the query. Both loaders run on the main thread, ignore failures, and
 * clear IsBusy in finally.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Input;
using zalteno.Models;
using zalteno.ViewModels;
using Xamarin.Forms;

namespace zalteno.Views.Utilitare
{
    public class ArticoleModel : BaseViewModel
    {
        private bool _showCauta;
        private bool _showDep = true;
        private string _itemId;
        private Item _selectedDep, _selectedArt;
        
        public ICommand AddCommand { get; set; }
        public ICommand ImportCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public string ItemId
        {
            get { return _itemId; }
            set { SetProperty(ref _itemId, value); }
        }
        public bool ShowDep
        {
            get { return _showDep; }
            set { SetProperty(ref _showDep, value); }
        }

        public bool ShowCauta
        {
            get { return _showCauta; }
            set { SetProperty(ref _showCauta, value); }
        }
        public Item SelectedDep
        {
            get { return _selectedDep; }
            // Only a non-null department starts a load of its articles.
            set { SetProperty(ref _selectedDep, value); if (_selectedDep != null) GetArticole(); }
        }

        public Item SelectedArt
        {
            get { return _selectedArt; }
            // Every assignment goes through OnArtSelected. AddArticol sets this back to null after
            // navigating, so the same article can be picked again.
            set { SetProperty(ref _selectedArt, value); OnArtSelected(value); }
        }

        public ObservableCollection<Item> Items { get; }
        public ObservableCollection<Item> Depart { get; }
        public ArticoleModel()
        {
            Title = "Catalog Articole";
            Items = new ObservableCollection<Item>();
            Depart = new ObservableCollection<Item>();
            AddCommand = new Command<string>(AddArticol);
            ImportCommand = new Command(async () => { await Shell.Current.GoToAsync("ArticolImport"); });
            SearchCommand = new Command(ShowCautare);
        }

        /// <summary>
        /// Reloads departments each time the page shows, so edits made in ArticolEdit are
        /// reflected.
        /// </summary>
        public void OnAppearing()
        {
            IsBusy = true;
            GetDepart();
        }

        private void GetDepart()
        {
            IsBusy = true;
            // Depart is cleared and filled on the main thread because the page's list is bound to
            // it.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    Depart.Clear();
                    DataTable departs = await DS.GetDataDbAsync("SELECT id,nume FROM art_dep WHERE disabled=0");
                    foreach (DataRow dr in departs.Rows)
                    {
                        // A row whose id does not parse, or whose image lookup fails, is skipped
                        // and the rest still load.
                        try
                        {
                            string ID = dr["id"].ToString();
                            string img = await App.HELP.GetImage(ID + ".png", "departamente");

                            Depart.Add(new Item()
                            {
                                Id = int.Parse(ID),
                                Denumire = dr["nume"].ToString(),
                                Imagine = img
                            });
                        }catch(Exception)
                        {

                        }
                    }
                    // The first department is selected once the list is loaded; its setter loads
                    // the articles, else the selected one's articles are loaded again.
                    if (Depart.Count > 0)
                    {
                        if (SelectedDep == null)
                        {
                            SelectedDep = Depart[0];
                        }
                        else
                            GetArticole();
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        void OnArtSelected(Item item)
        {
            if (item == null)
                return;

            AddArticol(item.Id.ToString());
        }

        async void AddArticol(string id)
        {
            IsBusy = true;
            // The selection is cleared after the navigation finishes; the null it sets makes
            // OnArtSelected return at once.
            await Shell.Current.GoToAsync($"ArticolEdit?{nameof(ArticolEditModel.ItemId)}={id}");
            SelectedArt = null;
            IsBusy = false;
        }

        void GetArticole()
        {
            IsBusy = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    Items.Clear();
                    // SelectedDep is read when this runs; callers only start this when it is not
                    // null.
                    DataTable articole = await DS.GetDataDbAsync($"SELECT id,denumire,pret,stocReal,UM FROM art_catalog WHERE iddep={SelectedDep.Id}");
                    foreach (DataRow dr in articole.Rows)
                    {
                        string ID = dr["id"].ToString();
                        string IMG = await App.HELP.GetImage(ID + ".png", "articole");
                        string stoc = "Stoc : " + App.HELP.FormatDouble(dr["stocReal"].ToString(), 3) + " " + dr["UM"].ToString();
                        string pret = "Pret : " + App.HELP.FormatDouble(dr["pret"].ToString());
                        // Here LeftText and RightText hold the ready-made stock and price labels
                        // for the list.
                        Item it = new Item()
                        {
                            Id = int.Parse(ID),
                            Denumire = dr["denumire"].ToString(),
                            Imagine = IMG,
                            RightText = pret,
                            LeftText = stoc
                        };
                        Items.Add(it);
                    }
                }
                catch (Exception)
                {

                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Switches between the search panel and the department panel; the two flags are always set
        /// opposite to each other.
        /// </summary>
        private void ShowCautare(object obj)
        {
            if (ShowCauta)
            {
                ShowCauta = false;
                ShowDep = true;
            }
            else
            {
                ShowCauta = true;
                ShowDep = false;
            }
        }
    }
}
