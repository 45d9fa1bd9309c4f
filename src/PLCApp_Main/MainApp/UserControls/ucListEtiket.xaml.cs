/*
 * Shows a searchable list of strip label models. At construction it finds classes in the
 * MainApp.Etiketler namespace by reflection, creates one instance of each and binds them to
 * lstSerit. Typing in txtAra replaces the list source with a filtered view over SeritSource, and
 * SeritSource itself stays unchanged. A double-click stores the clicked model in SeciliSerit and
 * raises Selected, while SelectItem sets SeciliSerit by class name without raising it.
 */
using MainApp.Etiketler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MainApp.UserControls
{
    public partial class ucListEtiket : UserControl
    {
        List<BaseSeritEtiket> _seritSource;
        public List<BaseSeritEtiket> SeritSource
        {
            get { return _seritSource; }
            set { _seritSource = value; }
        }
        private BaseSeritEtiket _seciliSerit;
        public BaseSeritEtiket SeciliSerit
        {
            get { return _seciliSerit; }
            set { _seciliSerit = value; }
        }
        public event EventHandler Selected;
        public ucListEtiket()
        {
            InitializeComponent();

            try
            {
                SeritSource = new List<BaseSeritEtiket>();
                // Any class whose full name starts with MainApp.Etiketler qualifies, except the
                // base class. Classes that cannot be created are dropped by the loop below.
                var allTypeList = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && t.FullName.StartsWith("MainApp.Etiketler") && !t.FullName.Contains("BaseSeritEtiket")).ToList();
                foreach (var item in allTypeList)
                {
                    try
                    {
                        // The type may not be found under that exact namespace, or may not be a
                        // BaseSeritEtiket. In either case CreateInstance returns null, the
                        // ClassName assignment throws, and the empty catch skips that class.
                        BaseSeritEtiket newSerit = CreateInstance<BaseSeritEtiket>(item.Name);
                        newSerit.ClassName = item.Name;
                        SeritSource.Add(newSerit);
                    }
                    catch (Exception)
                    {
                    }

                }
                lstSerit.ItemsSource = SeritSource;

            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Looks up the type by name in the assembly loaded from the running assembly's file path.
        /// Any failure, including an unknown name, returns null instead of throwing.
        /// </summary>
        public static I CreateInstance<I>(string name) where I : class
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string path = new Uri(assembly.GetName().CodeBase).LocalPath;


                Assembly MyAssembly;
                MyAssembly = Assembly.LoadFrom(path);
                Type type;
                type = MyAssembly.GetType("MainApp.Etiketler." + name);
                return Activator.CreateInstance(type) as I;
            }
            catch (Exception)
            {
                return null;
            }

        }
        private void txtAra_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty search shows every model. Otherwise a model is kept when its Adi or
            // Aciklama contains the text, compared case-sensitively. For example, "cts" matches
            // nothing, while "mm" matches every model.
            lstSerit.ItemsSource = SeritSource.Where(x => ((string.IsNullOrEmpty(txtAra.Text) || x.Serit.Adi.IndexOf(txtAra.Text) >= 0) || (x.Serit.Aciklama.IndexOf(txtAra.Text) >= 0)));
        }
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void lstSerit_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on an empty area leaves SeciliSerit unchanged and raises nothing.
            if (lstSerit.SelectedItem == null) return;
            SeciliSerit = (BaseSeritEtiket)lstSerit.SelectedItem;
            if (Selected != null)
            {
                Selected(this, e);
            }
        }
        /// <summary>
        /// Searches only the items currently shown, so an active filter can hide the match. With no
        /// match, SeciliSerit keeps its old value, and the list's own selection never changes.
        /// </summary>
        public void SelectItem(string className)
        {
            foreach (var item in lstSerit.Items)
            {
                if (((BaseSeritEtiket)item).ClassName == className)
                {
                    SeciliSerit = (BaseSeritEtiket)item;
                    break;
                }
            }
        }
    }

}
