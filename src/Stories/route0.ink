# chats: operator
VAR OperatorContact = true
VAR PatreonMode = false

=== route0 ===
= intro
#chat: operator
Welcome to the agency, new recruit. #tutorial: setup #sp: speaker
I'm your operator. #sp: speaker
Got it. #sp: mc
Ready for your first assignment? #sp: speaker
* Ready!
* Not yet.
- Then meet your first contact. #sp: speaker
Good luck. #tutorial: finish
-> END
