# chats: rachel, mia
VAR RachelContact = true
VAR MiaContact = false
VAR PatreonMode = false

=== route1 ===
= root11
#chat: rachel #sp: speaker
Hey, it's Rachel from school.
Hi Rachel! #sp: mc
Look at this. #sp: speaker
route1_0 #ph: speaker
Do you want to meet my friend Mia? #sp: speaker
* Sure.
* Maybe later.
- I'll give you her number. #contact: MiaContact_1 #sp: speaker
~ MiaContact = true
-> mia1

= mia1
#chat: mia
Hi, I'm Mia. #sp: speaker
An hour later #timeskip: 60 #sp: pause
Send me a photo of the campus! #sp: speaker
route0_1 #ph: photo
Thanks! Bye for now. #contact: MiaContact_0 #sp: speaker
~ MiaContact = false
-> root12

= root12
#chat: rachel
The next day #dayskip: Monday #sp: pause
Morning! Here's me at the beach. #prog: save #sp: mc
route0_2 #ph: mc
Evening already #dayskip: Monday_2130 #sp: pause
-> end

= end
#chat: rachel
That was a great week. #prog: save #ending: 0 #sp: speaker
Starting over. #contact: clear #sp: speaker
-> wait

= wait
#chat: rachel
To be continued...
-> wait
