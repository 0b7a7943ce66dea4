/*
 * Fills the contact list with sixteen fixed sample entries when it is loaded, each with a photo
 * address, a full name and a second text line.
 */
using System;

namespace HandsfreeSms.ViewModel
{
    public class Contacts : BindingList<Contact>
    {
        /// <summary>
        /// Each Add raises its own Add notification carrying the new contact's index, so bound
        /// views update once per contact. Nothing clears the list or checks for duplicates, so
        /// running this again appends a second copy of all sixteen.
        /// </summary>
        protected override void LoadOverride(bool async = true)
        {
            // Each Uri is built from an absolute address when its contact is created. The second
            // lines repeat a cycle of four phrases in order, so entries one, five, nine and
            // thirteen share theirs.
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact01.jpg"), FullName = "Анна Орлова", LineTwo = "Maecenas praesent accumsan bibendum" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact02.jpg"), FullName = "Ольга Белова", LineTwo = "Dictumst eleifend facilisi faucibus" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact03.jpg"), FullName = "Игорь Смирнов", LineTwo = "Habitant inceptos interdum lobortis" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact04.jpg"), FullName = "Павел Волков", LineTwo = "Nascetur pharetra placerat pulvinar" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact05.jpg"), FullName = "Наталья Зайцева", LineTwo = "Maecenas praesent accumsan bibendum" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact06.jpg"), FullName = "Юлия Морозова", LineTwo = "Dictumst eleifend facilisi faucibus" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact07.jpg"), FullName = "Алексей Новиков", LineTwo = "Habitant inceptos interdum lobortis" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact08.jpg"), FullName = "Светлана Павлова", LineTwo = "Nascetur pharetra placerat pulvinar" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact09.jpg"), FullName = "Олег Козлов", LineTwo = "Maecenas praesent accumsan bibendum" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact10.jpg"), FullName = "Виктор Лебедев", LineTwo = "Dictumst eleifend facilisi faucibus" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact11.jpg"), FullName = "Галина Егорова", LineTwo = "Habitant inceptos interdum lobortis" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact12.jpg"), FullName = "Вера Соловьева", LineTwo = "Nascetur pharetra placerat pulvinar" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact13.jpg"), FullName = "Людмила Васильева", LineTwo = "Maecenas praesent accumsan bibendum" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact14.jpg"), FullName = "Нина Фролова", LineTwo = "Dictumst eleifend facilisi faucibus" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact15.jpg"), FullName = "Артём Голубев", LineTwo = "Habitant inceptos interdum lobortis" });
            Add(new Contact() { PhotoUri = new Uri("http://photos.example/contact16.jpg"), FullName = "Алла Комарова", LineTwo = "Nascetur pharetra placerat pulvinar" });
        }
    }
}
