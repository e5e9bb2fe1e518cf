/*
 * Menu page shown after login that opens one of three pages (MisIdeas, IdeasAprobadas, Idea), each
 * given the user name set through UserName. Each time the page appears, it re-enables the buttons
 * and plays a flip-in rotation of Options. Each handler disables all three buttons and shows the
 * indicator before it navigates. A clicked counter lets only a call that raises it to 1 proceed,
 * and the counter is reset at the end of every call, including skipped ones. The hardware back
 * button is swallowed, and logging out pops back to the login page.
 */
using IdeasApp.Opciones;
using System;
using Xamarin.Forms;

namespace IdeasApp
{
    public partial class SelectMenu : ContentPage
    {
        /// <summary>
        /// Set by the login page through UserName; if it is never set, null is passed to the next
        /// pages.
        /// </summary>
        string Nombre;
        int clicked = 0;

        public SelectMenu()
        {
            ToolbarItems.Clear();
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The handlers disable these buttons and never re-enable them, so coming back to this
            // page is what makes them usable again.
            MiIdeaBtn.IsEnabled = true;
            AprovBtn.IsEnabled = true;
            NuevoBtn.IsEnabled = true;

            // Rotates about the left edge from 180° to 0° over 1000 ms, then restores the centre
            // anchor for later transforms.
            Options.AnchorX = 0;
            Options.RotationY = 180;
            await Options.RotateYTo(0, 1000, Easing.CubicOut);
            Options.AnchorX = 0.5;
        }

        public void UserName(string u)
        {
            this.Nombre = u;

        }
        public async void OnMisIdeasClicked(object sender, EventArgs e)
        {
            clicked++;
            if (clicked == 1)
            {
                MiIdeaBtn.IsEnabled = false;
            NuevoBtn.IsEnabled = false;
            AprovBtn.IsEnabled = false;

            ActInd.IsRunning = true;
            ActInd.IsVisible = true;

            MisIdeas Mi = new MisIdeas();
            // This call is awaited, so its work finishes before the page is pushed.
            await Mi.UserName(Nombre);

            await Navigation.PushAsync(Mi);
            ActInd.IsRunning = false;
            }
            // The reset sits outside the if, so even a skipped call clears the count.
            clicked = 0;
            
        }

        public async void OnIdeasAprovadasClicked(object sender, EventArgs e)
        {
            clicked++;
            if (clicked == 1)
            {
                MiIdeaBtn.IsEnabled = false;
                NuevoBtn.IsEnabled = false;
                AprovBtn.IsEnabled = false;

                ActInd.IsRunning = true;
                ActInd.IsVisible = true;

                IdeasAprobadas IA = new IdeasAprobadas();
                await IA.UserName(Nombre);
                await Navigation.PushAsync(IA);
                ActInd.IsRunning = false;
            }
            clicked = 0;
            
        }

        public async void OnNuevaIdeasClicked(object sender, EventArgs e)
        {
            clicked++;
            if (clicked == 1)
            {
                MiIdeaBtn.IsEnabled = false;
                NuevoBtn.IsEnabled = false;
                AprovBtn.IsEnabled = false;

                ActInd.IsRunning = true;
                ActInd.IsVisible = true;

                Idea Idea = new Idea();
                // Unlike the other two pages, this UserName call is not awaited.
                Idea.UserName(Nombre);
                await Navigation.PushAsync(Idea);
                ActInd.IsRunning = false;
            }
            clicked = 0;
        }

        public async void LogOutClick(object sender, EventArgs args)
        {
            // The accept button reads "Cancelar" and the cancel button reads "OK", so answer is
            // false when OK is tapped, and that case logs out.
            var answer = await DisplayAlert("Cerrar Sesión", "Desea cerrar la sesión actual?", "Cancelar", "OK");

            if (!answer)
            {
                // The root is the MainPage login screen that App wraps in the NavigationPage.
                await Navigation.PopToRootAsync();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so going back to login requires the
            // logout prompt.
            return true;
        }


    }
}
